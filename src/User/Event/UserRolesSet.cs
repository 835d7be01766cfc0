/*
 * Event replacing a user's whole role list; a null list leaves no roles.
 */
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

public record UserRolesSet(AggregateID<User> ID, AggregateID<Role.Role>[]? Roles)
  : AggregateEvent<User>(ID);
