/*
 * Command carrying a UserInfo for one User aggregate; the base receives null as its second
 * argument.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeOwnUserInfo(AggregateID<User> ID, UserInfo Info)
	: AggregateCommand<User>(ID, null);
