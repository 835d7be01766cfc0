/*
 * Runs the user-management commands end to end through CommandBus. The first administrator
 * registers, logs in and becomes the current user. It then opens a role carrying ManageUsers,
 * registers a second user and gives her that role. Last, it prints both permissions for every user
 * the projection lists.
 */
using ALBELOR.ContextComponents.UserManagement.BC;
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.ContextComponents.UserManagement.BC.Role.Command;
using ALBELOR.ContextComponents.UserManagement.BC.User;
using ALBELOR.ContextComponents.UserManagement.BC.User.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

// The first administrator registers and logs in.
AggregateID<User> adminID = new(Guid.NewGuid());
CommandBus.Send(new RegisterAdminUser(adminID, "admin", "admin-secret"));
CommandBus.Send(new LoginUser(adminID, "admin-secret", "desk-1", "session-1", "127.0.0.1", StayLoggedIn: true, AcceptAnyPassword: false));
// Later commands read the current user for their permission checks; the tests show a DisableUser
// sent with no current user is refused.
UserProjection.CurrentUser = UserProjection.Instance[adminID];

// The administrator opens a role for user managers and gives it to a new user.
AggregateID<Role> managersID = new(Guid.NewGuid());
CommandBus.Send(new OpenRole(managersID, "User managers", [BasePermission.ManageUsers]));

AggregateID<User> aliceID = new(Guid.NewGuid());
UserInfo aliceInfo = new("Alice", "Smith", "alice@example.org", "555-0100", "Example Ltd");
CommandBus.Send(new RegisterUser(aliceID, "alice", "alice-secret", aliceInfo, null!));
CommandBus.Send(new SetUserRoles(aliceID, [managersID]));

foreach (UserProjection.UserEntry user in UserProjection.Instance.AllUsers)
{
    Console.WriteLine($"{user.Name}: ManageUsers={user.HasPermission(BasePermission.ManageUsers)}, ManageRoles={user.HasPermission(BasePermission.ManageRoles)}");
}
