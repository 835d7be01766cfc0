/*
 * Command carrying an ICustomUserInfo for the User aggregate identified by ID.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeUserCustomInfo(AggregateID<User> ID, ICustomUserInfo Info)
	: AggregateCommand<User>(ID, null);
