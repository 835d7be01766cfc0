/*
 * Adds to event-sourcing commands the ID of the user who issued them and an optional permission
 * gate. The constructor stamps the current user, and CanBeSent later looks that user up in the
 * UserProjection and checks the required permission, throwing instead of returning false when the
 * check fails.
 */
namespace ALBELOR.ContextComponents.UserManagement.BC;

using ES;
using MQ;
using User;

public abstract record AggregateCommand<T>:
    ES.AggregateCommand<T>,
    IVerifiableCommand
{
    private readonly BasePermission RequiredPermission;

    public AggregateCommand(AggregateID<T> id, BasePermission permission = null) : base(id)
    {
        IssuedBy = UserProjection.CurrentUser?.UserID.ID ?? Guid.Empty;
        RequiredPermission = permission;
    }

    public bool CanBeSent()
    {
        // A null permission lets the command through before any user lookup, so it also passes
        // when nobody is logged in.
        if (RequiredPermission == null)
        {
            return true;
        }

        // Checks the issuer captured at construction, not whoever is logged in at send time.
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
}
