/*
 * Checks roles through commands and projections: RoleProjection following a role as it is changed,
 * disabled, enabled and closed, and a user's permissions following the roles given to them. It
 * also checks the fixed permission list and that the administrator role refuses every edit. Tests
 * that send role commands first log in a fresh administrator.
 */
using ALBELOR.ContextComponents.UserManagement.BC;
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.ContextComponents.UserManagement.BC.Role.Command;
using ALBELOR.ContextComponents.UserManagement.BC.User;
using ALBELOR.ContextComponents.UserManagement.BC.User.Command;
using ALBELOR.ES;
using ALBELOR.MQ;
using static Tests.Given;

namespace Tests;

public class RoleTests
{
    private static RoleProjection Roles => RoleProjection.Instance;

    /// <summary>
    /// Names each role after its new GUID, so role names stay unique across tests sharing the
    /// history.
    /// </summary>
    private static AggregateID<Role> OpenRole(params BasePermission[] permissions)
    {
        AggregateID<Role> id = new(Guid.NewGuid());
        CommandBus.Send(new OpenRole(id, $"role-{id.ID}", permissions));
        return id;
    }

    [Fact]
    public void RoleProjectionFollowsTheRolesState()
    {
        AdminLoggedIn();
        AggregateID<Role> id = OpenRole(BasePermission.ManageUsers);
        // Taken after the role is opened, so the checks below show that disabling keeps the role
        // counted and closing drops the count by one.
        int count = Roles.Count;

        CommandBus.Send(new ChangeRole(id, "Editors", [BasePermission.ManageRoles]));
        Assert.Equal("Editors", Roles[id].Name);
        Assert.Equal([BasePermission.ManageRoles], Roles[id].Permissions);
        // The role is enabled here and appears under Filter(true, false, false); once disabled, it
        // appears under Filter(false, false, false).
        Assert.Contains(Roles.Filter(true, false, false), r => r.RoleID == id);

        CommandBus.Send(new DisableRole(id));
        Assert.True(Roles[id].IsDisabled);
        Assert.Contains(Roles.Filter(false, false, false), r => r.RoleID == id);
        Assert.DoesNotContain(Roles.EnabledRoles, r => r.RoleID == id);
        Assert.DoesNotContain(Roles.GetActiveRoles(), r => r.RoleID == id);
        Assert.Equal(count, Roles.Count);

        CommandBus.Send(new EnableRole(id));
        Assert.Contains(Roles.GetActiveRoles(), r => r.RoleID == id);

        CommandBus.Send(new CloseRole(id, "unused"));
        Assert.True(Roles[id].IsClosed);
        Assert.DoesNotContain(Roles.EnabledRoles, r => r.RoleID == id);
        Assert.Equal(count - 1, Roles.Count);
        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new CloseRole(id, "again")));
    }

    [Fact]
    public void UserHoldsPermissionsOfEnabledOpenRolesOnly()
    {
        AdminLoggedIn();
        AggregateID<Role> roleID = OpenRole(BasePermission.ManageUsers);
        AggregateID<User> id = User();

        CommandBus.Send(new SetUserRoles(id, [roleID]));
        // The entry is fetched once yet answers differently after each role command, so the test
        // expects HasPermission to read the role's current state at call time rather than a copy
        // taken at SetUserRoles.
        UserProjection.UserEntry user = Users[id]!;
        Assert.True(user.HasRole(roleID));
        Assert.True(user.HasPermission(BasePermission.ManageUsers));
        Assert.False(user.HasPermission(BasePermission.ManageRoles));

        CommandBus.Send(new DisableRole(roleID));
        Assert.False(user.HasPermission(BasePermission.ManageUsers));
        CommandBus.Send(new EnableRole(roleID));
        Assert.True(user.HasPermission(BasePermission.ManageUsers));
        CommandBus.Send(new CloseRole(roleID, "gone"));
        Assert.False(user.HasPermission(BasePermission.ManageUsers));
    }

    [Fact]
    public void PermissionListHoldsManageUsersAndManageRoles()
    {
        // Assert.Equal compares the sequences in order, so a new permission or a reordering needs
        // this list updated.
        Assert.Equal([BasePermission.ManageUsers, BasePermission.ManageRoles], BasePermission.AllPermissions<BasePermission>());
    }

    [Fact]
    public void AdministratorRoleCanNotBeEdited()
    {
        AdminLoggedIn();
        // Every edit command on this fixed ID throws, and the role stays enabled afterwards.
        AggregateID<Role> admin = Role.AdminRoleID;

        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new OpenRole(admin, "Admin", [])));
        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new ChangeRole(admin, "Admin", [])));
        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new DisableRole(admin)));
        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new EnableRole(admin)));
        Assert.Throws<BCException<Role>>(() => CommandBus.Send(new CloseRole(admin, "no")));
        Assert.Contains(Roles.EnabledRoles, r => r.RoleID == admin);
    }
}
