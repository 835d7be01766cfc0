// Stand-in for the event-sourcing framework the library is built on (namespace ALBELOR.ES):
// only the members the library calls, keeping the whole history in memory.
using System.Reflection;
using ALBELOR.MQ;

namespace ALBELOR.ES;

public interface ITransferObject { }

public interface IInfrastructureEvent : IEvent { }

public interface IAggregateEvent : IInfrastructureEvent
{
    object ID { get; }
    Guid IssuedBy { get; set; }
}

public readonly record struct AggregateID<T>(Guid ID);

public abstract class AggregateRoot<T> where T : AggregateRoot<T>
{
    public AggregateID<T> ID { get; protected set; }

    public abstract void Apply(IEvent @event);
}

public abstract record AggregateCommand<T>(AggregateID<T> ID)
{
    public Guid IssuedBy { get; init; }
}

public abstract record InfrastructureEvent<T> : IInfrastructureEvent
{
    protected InfrastructureEvent(AggregateID<T> ID) => this.ID = ID;

    public AggregateID<T> ID { get; init; }
}

public abstract record AggregateEvent<T> : InfrastructureEvent<T>, IAggregateEvent
{
    protected AggregateEvent(AggregateID<T> ID) : base(ID) { }

    public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;

    public Guid IssuedBy { get; set; }

    object IAggregateEvent.ID => ID;
}

/// <summary>
/// The events sent so far, in order, and the projections that get every new one.
/// </summary>
internal static class EventHistory
{
    internal static readonly List<IInfrastructureEvent> Events = [];
    internal static readonly List<Action<IEvent>> Projections = [];

    internal static void Append(IInfrastructureEvent @event)
    {
        Events.Add(@event);
        foreach (Action<IEvent> projection in Projections.ToArray())
        {
            projection(@event);
        }
    }

    /// <summary>
    /// Calls the target's private On(argument's type); false when it has no such handler.
    /// </summary>
    internal static bool TryInvokeOn(object target, object argument, out object? result)
    {
        MethodInfo? handler = target.GetType().GetMethod("On", BindingFlags.Instance | BindingFlags.NonPublic, [argument.GetType()]);
        result = handler?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, [argument], null);
        return handler != null;
    }
}

/// <summary>
/// Made on first use from the whole history; an event goes to the subclass's private
/// On(ThatEventType) when it has one.
/// </summary>
public abstract class Projection<T> where T : Projection<T>, new()
{
    private static T? instance;

    public static T Instance
    {
        get
        {
            lock (EventHistory.Events)
            {
                if (instance == null)
                {
                    T projection = new();
                    EventHistory.Events.ForEach(projection.Handle);
                    EventHistory.Projections.Add(projection.Handle);
                    instance = projection;
                }
                return instance;
            }
        }
    }

    private void Handle(IEvent @event) => EventHistory.TryInvokeOn(this, @event, out _);
}

public class BCException<T> : Exception
{
    public AggregateID<T> ID { get; }

    public BCException(string message, AggregateID<T> id) : base(message) => ID = id;

    public BCException(Sys.InternationalString message, AggregateID<T> id) : this(message.ToString(), id) { }
}

public static class ValidationHelper
{
    public static void AssertNotDefault<T>(AggregateID<T> id)
    {
        if (id == default) throw new BCException<T>($"{typeof(T).Name} has no ID.", id);
    }

    public static void AssertExists<T>(bool isExisting, AggregateID<T> id)
    {
        if (!isExisting) throw new BCException<T>($"{typeof(T).Name} {id.ID} does not exist.", id);
    }

    public static void AssertDoesNotExists<T>(bool isExisting, AggregateID<T> id)
    {
        if (isExisting) throw new BCException<T>($"{typeof(T).Name} {id.ID} exists already.", id);
    }

    public static void AssertNotNullOrEmpty<T>(string? value, AggregateID<T> id)
    {
        if (string.IsNullOrEmpty(value)) throw new BCException<T>("A value is missing.", id);
    }

    public static void AssertEnabled<T>(bool isEnabled, AggregateID<T> id)
    {
        if (!isEnabled) throw new BCException<T>($"{typeof(T).Name} {id.ID} is disabled.", id);
    }

    public static void AssertNotEnabled<T>(bool isEnabled, AggregateID<T> id)
    {
        if (isEnabled) throw new BCException<T>($"{typeof(T).Name} {id.ID} is enabled.", id);
    }

    public static void AssertNotDefaultExistsAndNotClosed<T>(AggregateID<T> id, bool isExisting, bool isClosed)
    {
        AssertNotDefault(id);
        AssertExists(isExisting, id);
        if (isClosed) throw new BCException<T>($"{typeof(T).Name} {id.ID} is closed.", id);
    }
}
