/*
 * Base for domain events that turns the stored issuer into a typed user ID and supports positional
 * deconstruction into the aggregate ID.
 */
namespace ALBELOR.ContextComponents.UserManagement.BC;

using ES;
using User;

public abstract record AggregateEvent<T>: ES.AggregateEvent<T>
{
    protected AggregateEvent(AggregateID<T> ID) : base(ID)
    {
    }

    public AggregateID<User.User> GetIssuedByID() => new(IssuedBy);

    public void Deconstruct(out AggregateID<T> ID)
    {
        ID = this.ID;
    }
}
