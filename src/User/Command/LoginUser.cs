/*
 * Command carrying login details and two flags, StayLoggedIn and AcceptAnyPassword, for one User.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record LoginUser(AggregateID<User> ID, string Password, string Machine, string Session, string IpAddress, bool StayLoggedIn, bool AcceptAnyPassword)
	: AggregateCommand<User>(ID, null);
