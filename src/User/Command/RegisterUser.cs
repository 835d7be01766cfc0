/*
 * Command carrying a name, password, UserInfo and ICustomUserInfo for the User at ID.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record RegisterUser(AggregateID<User> ID, string Name, string Password, UserInfo Info, ICustomUserInfo CustomUserInfo)
	: AggregateCommand<User>(ID, null);
