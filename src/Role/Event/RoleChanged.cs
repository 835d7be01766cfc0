/*
 * Event recording a role's new name and permissions, keyed by the role ID.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role.Event
{
    record RoleChanged(
         AggregateID<Role> ID
         , string Name
         , BasePermission[] Permissions
         ) : AggregateEvent<Role>(ID);
}
