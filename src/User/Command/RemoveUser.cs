/*
 * Command to remove a user, with a reason and no permission argument.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command
{
    public record RemoveUser(
         AggregateID<User> ID
         , string Reason) : AggregateCommand<User>(ID);
}
