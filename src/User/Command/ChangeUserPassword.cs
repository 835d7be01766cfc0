/*
 * Command carrying a single password string, with no old-password or repeat field.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record ChangeUserPassword(AggregateID<User> ID, string Password)
	: AggregateCommand<User>(ID, null);
