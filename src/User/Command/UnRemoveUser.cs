/*
 * Command undoing a user's removal, passing ManageUsers to the base command.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command
{
    public record UnRemoveUser(
        AggregateID<User> ID
        ) : AggregateCommand<User>(ID, BasePermission.ManageUsers);
}
