/*
 * Command records for a Role aggregate. Each one passes its ID and BasePermission.ManageRoles to
 * AggregateCommand, so all five carry the same permission.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role.Command;

/// <summary>
/// Opening and changing both carry the full name and permission set rather than a partial update.
/// </summary>
public record OpenRole(AggregateID<Role> ID, string Name, BasePermission[] Permissions) : AggregateCommand<Role>(ID, BasePermission.ManageRoles);

public record ChangeRole(AggregateID<Role> ID, string Name, BasePermission[] Permissions) : AggregateCommand<Role>(ID, BasePermission.ManageRoles);

public record DisableRole(AggregateID<Role> ID) : AggregateCommand<Role>(ID, BasePermission.ManageRoles);

public record EnableRole(AggregateID<Role> ID) : AggregateCommand<Role>(ID, BasePermission.ManageRoles);

public record CloseRole(AggregateID<Role> ID, string Reason) : AggregateCommand<Role>(ID, BasePermission.ManageRoles);
