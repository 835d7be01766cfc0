/*
 * Command carrying a UserInfo for the User identified by ID.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeUserInfo(AggregateID<User> ID, UserInfo Info)
	: AggregateCommand<User>(ID, null);
