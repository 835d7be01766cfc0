/*
 * Command to enable a user, passing ManageUsers to the base command.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command
{
    public record EnableUser(
        AggregateID<User> ID
        ) : AggregateCommand<User>(ID, BasePermission.ManageUsers);
}
