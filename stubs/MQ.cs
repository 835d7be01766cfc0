// Stand-in for the event-sourcing framework the library is built on (namespace ALBELOR.MQ):
// sends a command to its aggregate in memory and hands the events to the projections.
using ALBELOR.ES;

namespace ALBELOR.MQ;

public interface IEvent { }

public interface IVerifiableCommand
{
    bool CanBeSent();
}

public static class CommandBus
{
    /// <summary>
    /// Rebuilds the aggregate from its earlier events, runs its On(command) handler and stores the
    /// events only when the handler yielded all of them without failing.
    /// </summary>
    public static IReadOnlyList<IInfrastructureEvent> Send<T>(ES.AggregateCommand<T> command) where T : AggregateRoot<T>, new()
    {
        lock (EventHistory.Events)
        {
            if (command is IVerifiableCommand verifiable && !verifiable.CanBeSent())
            {
                throw new InvalidOperationException($"{command.GetType().Name} can not be sent.");
            }

            T aggregate = new();
            foreach (IInfrastructureEvent earlier in EventHistory.Events)
            {
                if (earlier is InfrastructureEvent<T> own && own.ID == command.ID)
                {
                    aggregate.Apply(earlier);
                }
            }

            if (!EventHistory.TryInvokeOn(aggregate, command, out object? result))
            {
                throw new InvalidOperationException($"{typeof(T).Name} has no handler for {command.GetType().Name}.");
            }
            List<IInfrastructureEvent> events = ((IEnumerable<IInfrastructureEvent>)result!).ToList();

            foreach (IInfrastructureEvent @event in events)
            {
                if (@event is IAggregateEvent aggregateEvent)
                {
                    aggregateEvent.IssuedBy = command.IssuedBy;
                }
                EventHistory.Append(@event);
            }
            return events;
        }
    }
}
