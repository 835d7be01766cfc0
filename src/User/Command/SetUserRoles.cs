/*
 * Command carrying an array of Role aggregate IDs for the User identified by ID.
 */
using ALBELOR.ES;
using ALBELOR.ContextComponents.UserManagement.BC.Role;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

public record SetUserRoles(AggregateID<User> ID, AggregateID<Role.Role>[] Roles)
	: AggregateCommand<User>(ID, null);
