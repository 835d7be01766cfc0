/*
 * Command logging a user out for one machine and session, with no permission argument.
 */
using ALBELOR.ES;

using static ALBELOR.ES.ValidationHelper;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command
{
    public record LogoutUser(
        AggregateID<User> ID,
        string Machine
        , string Session
        ) : AggregateCommand<User>(ID);
}
