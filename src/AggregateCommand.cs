using System.Text;

namespace ALBELOR.ContextComponents.UserManagement.BC;

using ES;
using MQ;
using User;

public abstract record AggregateCommand<T>:
    ES.AggregateCommand<T>,
    IVerifiableCommand
{
    private readonly BasePermission RequiredPermission;

    protected override Type EqualityContract => typeof(AggregateCommand<T>);

    public AggregateCommand(AggregateID<T> id, BasePermission permission = null) : base(id)
    {
        IssuedBy = UserProjection.CurrentUser?.UserID.ID ?? Guid.Empty;
        RequiredPermission = permission;
    }

    public bool CanBeSent()
    {
        if (RequiredPermission == null)
        {
            return true;
        }

        UserProjection.UserEntry? userData = Projection<UserProjection>.Instance[new AggregateID<User.User>(IssuedBy)];
        if (userData == null)
        {
            throw new Exception($"no user is logged in, but {GetType()} requires permissions");
        }

        if (!userData.HasPermission(RequiredPermission))
        {
            throw new Exception($"user is missing permission: {RequiredPermission}");
        }

        return true;
    }

    public override string ToString()
    {
        StringBuilder builder = new();
        _ = builder.Append(nameof(AggregateCommand<T>));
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
        unchecked
        {
            return (base.GetHashCode() * -1521134295) + EqualityComparer<BasePermission>.Default.GetHashCode(RequiredPermission);
        }
    }
    
    public virtual bool Equals(AggregateCommand<T>? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<BasePermission>.Default.Equals(RequiredPermission, other.RequiredPermission));
    }
    
    protected AggregateCommand(AggregateCommand<T> original)
        : base(original) =>
        RequiredPermission = original.RequiredPermission;
}
