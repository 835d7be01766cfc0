/*
 * Command removing a user's automatic login on one named machine.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command
{
    public record RemoveUserAutoLogin(
          AggregateID<User> ID,
          string Machine
          ) : AggregateCommand<User>(ID);
}
