using System.Text;

namespace ALBELOR.ContextComponents.UserManagement.BC;

using ES;
using User;

public abstract record AggregateEvent<T>: ES.AggregateEvent<T>
{
    protected AggregateEvent(AggregateID<T> ID) : base(ID)
    {
    }

    protected override Type EqualityContract => typeof(AggregateEvent<T>);

    public AggregateID<User.User> GetIssuedByID() => new(IssuedBy);

    public override string ToString()
    {
        StringBuilder builder = new();
        _ = builder.Append(nameof(AggregateEvent<T>));
        _ = builder.Append(" { ");
        if (PrintMembers(builder))
        {
            _ = builder.Append(' ');
        }
        _ = builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    
    public virtual bool Equals(AggregateEvent<T>? other)
    {
        return ReferenceEquals(this, other) || base.Equals(other);
    }
    protected AggregateEvent(AggregateEvent<T> original)
        : base(original) { }

    public void Deconstruct(out AggregateID<T> ID)
    {
        ID = this.ID;
    }
}
