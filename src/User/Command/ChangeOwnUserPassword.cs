/*
 * Command carrying the old, new and repeated new password for one User.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeOwnUserPassword(AggregateID<User> ID, string OldPassword, string NewPassword, string RepeatedNewPassword)
	: AggregateCommand<User>(ID, null);
