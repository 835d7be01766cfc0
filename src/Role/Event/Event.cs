/*
 * Internal event records for disabling, enabling and closing a Role. Only RoleClosed carries data
 * beyond the ID: the close reason.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role.Event;

internal record RoleDisabled(AggregateID<Role> ID) : AggregateEvent<Role>(ID);

internal record RoleEnabled(AggregateID<Role> ID) : AggregateEvent<Role>(ID);

internal record RoleClosed(AggregateID<Role> ID, string Reason) : AggregateEvent<Role>(ID);
