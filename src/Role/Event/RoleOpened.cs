/*
 * Event recording a newly opened role's ID, name and initial permissions.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role.Event
{
    record RoleOpened(
        AggregateID<Role> ID
        , string Name
        , BasePermission[] Permissions
        ) : AggregateEvent<Role>(ID);
}
