/*
 * Command carrying a new password twice, a token and a TimeSpan ValidityPeriod for one User.
 */
using System;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeOwnUserPasswordWithToken(AggregateID<User> ID, string NewPassword, string RepeatedNewPassword, string Token, TimeSpan ValidityPeriod)
	: AggregateCommand<User>(ID, null);
