/*
 * Checks the user aggregate through commands and UserProjection reads. It covers registration,
 * self-registration and lookup by login name, plus logins that bind a machine. It also covers
 * password changes by old password, by token and by an administrator, and info changes. Further
 * tests cover enable, disable, remove and restore, and refusals that must leave the projection
 * unchanged. Tests needing permissions first log in a fresh administrator; the rest run under
 * whatever current user was last set.
 */
using ALBELOR.ContextComponents.UserManagement.BC;
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.ContextComponents.UserManagement.BC.User;
using ALBELOR.ContextComponents.UserManagement.BC.User.Command;
using ALBELOR.ES;
using ALBELOR.MQ;
using static Tests.Given;

namespace Tests;

public class UserTests
{
    [Fact]
    public void RegisteredAdministratorHoldsEveryPermission()
    {
        AggregateID<User> id = AdminLoggedIn();

        // Assert.Single with a predicate also proves the admin is listed exactly once.
        UserProjection.UserEntry admin = Assert.Single(Users.AllUsers, u => u.UserID == id);
        Assert.True(admin.HasRole(Role.AdminRoleID));
        // Iterates the full permission list, so a permission added later is checked too.
        Assert.All(BasePermission.AllPermissions<BasePermission>(), p => Assert.True(admin.HasPermission(p)));
    }

    [Fact]
    public void SelfRegisteredUserIsListedUnlessRepeatedPasswordDiffers()
    {
        AggregateID<User> id = new(Guid.NewGuid());
        CommandBus.Send(new SelfRegisterUser(id, "self", "pw", "pw", Info("Sam")));
        Assert.Equal("Sam", Users[id]!.Info!.FirstName);

        AggregateID<User> refused = new(Guid.NewGuid());
        // The repeated password differs, so the command throws, and the next line checks that the
        // projection holds no entry for that ID.
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new SelfRegisterUser(refused, "self", "pw", "other", Info("Sam"))));
        Assert.Null(Users[refused]);
    }

    [Fact]
    public void RegisteredUserIsFoundByLoginNameWhateverTheCase()
    {
        AggregateID<User> id = User();

        // The stored name is user-<guid>, whose GUID text is lower-case hex. Upper-casing turns it
        // into USER-<GUID>, so the lookup must ignore case on every character. Single also proves
        // the GUID-based name matched only this user.
        UserProjection.UserEntry user = Assert.Single(Users.GetUsersByLoginName($"USER-{id.ID}".ToUpperInvariant()));
        Assert.Equal(id, user.UserID);
        Assert.Equal("Jo", user.Info!.FirstName);
        // CustomInfo is a record, so this compares by Department value rather than by reference.
        Assert.Equal(new CustomInfo("Sales"), user.CustomInfo);
    }

    /// <summary>
    /// Users[machine] gives the user bound to a machine, and default when none is bound.
    /// </summary>
    [Fact]
    public void StayLoggedInBindsTheMachineUntilLogoutOrAutoLoginRemoval()
    {
        AggregateID<User> id = User();
        string machine = $"pc-{id.ID}";

        Login(id, "secret", machine);
        Assert.Equal(id, Users[machine]);
        Assert.Contains(Users[id]!.Logins, l => l.MachineID == machine);

        CommandBus.Send(new LogoutUser(id, machine, "session"));
        Assert.Equal(default, Users[machine]);

        Login(id, "secret", machine);
        CommandBus.Send(new RemoveUserAutoLogin(id, machine));
        Assert.Equal(default, Users[machine]);
    }

    [Fact]
    public void ChangedPasswordLogsInAndUnbindsMachines()
    {
        AggregateID<User> id = User("old");
        string machine = $"pc-{id.ID}";
        Login(id, "old", machine);

        // Changing the own password also unbinds the machine the user stayed logged in on.
        CommandBus.Send(new ChangeOwnUserPassword(id, "old", "own", "own"));
        Assert.Equal(default, Users[machine]);
        Login(id, "own");
        Assert.Throws<BCException<User>>(() => Login(id, "old"));

        // The token carries the user ID as text with the change-password purpose; the ! only
        // silences the nullable warning.
        string token = TokenHelper.CreateToken(id.ID.ToString(), TokenHelper.ChangePasswordOrCreateLoginPurpose)!;
        CommandBus.Send(new ChangeOwnUserPasswordWithToken(id, "token", "token", token, TimeSpan.FromMinutes(5)));
        Login(id, "token");
        // Each new password replaces the last, so the previous one is refused.
        Assert.Throws<BCException<User>>(() => Login(id, "own"));

        // a token emailed before the application restarted, made by an earlier process
        CommandBus.Send(new ChangeOwnUserPasswordWithToken(id, "emailed", "emailed", "uVB1+sS6t4BcSZILhROFhEShUxBpwBaK0wchSuqb5ALuqRfOcK8+6RA6lUjCgO==", default));
        Login(id, "emailed");

        CommandBus.Send(new ChangeUserPassword(id, "set"));
        Login(id, "set");
        Assert.Throws<BCException<User>>(() => Login(id, "token"));
    }

    [Fact]
    public void ChangedInfoIsShownAndLaterCommandsStillWork()
    {
        AggregateID<User> id = User();

        CommandBus.Send(new ChangeOwnUserInfo(id, Info("Own")));
        Assert.Equal("Own", Users[id]!.Info!.FirstName);
        CommandBus.Send(new ChangeUserInfo(id, Info("Other")));
        Assert.Equal("Other", Users[id]!.Info!.FirstName);
        CommandBus.Send(new ChangeUserCustomInfo(id, new CustomInfo("Support")));
        Assert.Equal(new CustomInfo("Support"), Users[id]!.CustomInfo);

        Login(id, "secret");
        // Exactly one login record: the info changes added none, and the login without a machine
        // added one.
        Assert.Single(Users[id]!.Logins);
    }

    [Fact]
    public void UserMovesBetweenEnabledDisabledOpenAndClosed()
    {
        AdminLoggedIn();
        AggregateID<User> id = User();

        CommandBus.Send(new DisableUser(id));
        Assert.Contains(Users.DisabledUsers, u => u.UserID == id);
        Assert.DoesNotContain(Users.EnabledUsers, u => u.UserID == id);

        CommandBus.Send(new EnableUser(id));
        Assert.Contains(Users.EnabledUsers, u => u.UserID == id);

        // Removing closes the user rather than deleting it: the entry moves to ClosedUsers, and
        // UnRemoveUser brings it back to OpenUsers.
        CommandBus.Send(new RemoveUser(id, "left"));
        Assert.Contains(Users.ClosedUsers, u => u.UserID == id);
        Assert.DoesNotContain(Users.OpenUsers, u => u.UserID == id);

        CommandBus.Send(new UnRemoveUser(id));
        Assert.Contains(Users.OpenUsers, u => u.UserID == id);
        Assert.DoesNotContain(Users.ClosedUsers, u => u.UserID == id);
    }

    [Fact]
    public void CommandNeedingPermissionIsRefusedWithoutIt()
    {
        AggregateID<User> id = User();

        UserProjection.CurrentUser = null;
        // ThrowsAny accepts any exception type, so the test does not fix which one a missing
        // current user raises.
        Assert.ThrowsAny<Exception>(() => CommandBus.Send(new DisableUser(id)));
        // A plain registered user holds no permission, so it is refused too.
        UserProjection.CurrentUser = Users[User()];
        Assert.ThrowsAny<Exception>(() => CommandBus.Send(new DisableUser(id)));

        Assert.Contains(Users.EnabledUsers, u => u.UserID == id);
    }

    [Fact]
    public void WrongPasswordsAndTokensAreRefusedAndChangeNothing()
    {
        AggregateID<User> id = User();
        string machine = $"pc-{id.ID}";
        Login(id, "secret", machine);
        string token = TokenHelper.CreateToken("payload", TokenHelper.ChangePasswordOrCreateLoginPurpose)!;
        string otherToken = TokenHelper.CreateToken("payload", "another purpose")!;

        Assert.Throws<BCException<User>>(() => Login(id, "wrong"));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new ChangeOwnUserPassword(id, "wrong", "new", "new")));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new ChangeOwnUserPassword(id, "secret", "new", "differs")));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new ChangeOwnUserPasswordWithToken(id, "new", "differs", token, TimeSpan.FromMinutes(5))));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new ChangeOwnUserPasswordWithToken(id, "new", "new", "bm63NDCkaZ0fFC1=", TimeSpan.FromMinutes(5))));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new ChangeOwnUserPasswordWithToken(id, "new", "new", otherToken, TimeSpan.FromMinutes(5))));

        // The machine is still bound and the old password still logs in, so none of the refused
        // commands changed the user.
        Assert.Equal(id, Users[machine]);
        Login(id, "secret");
    }

    [Fact]
    public void InvalidStateChangesAreRefused()
    {
        AdminLoggedIn();
        AggregateID<User> id = User();

        // Reusing an existing ID and an empty login name are both refused; null! custom info only
        // silences the nullable warning.
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new RegisterUser(id, "again", "pw", Info("Again"), null!)));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new RegisterUser(new(Guid.NewGuid()), "", "pw", Info("Empty"), null!)));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new EnableUser(id)));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new UnRemoveUser(id)));
        CommandBus.Send(new DisableUser(id));
        Assert.Throws<BCException<User>>(() => CommandBus.Send(new DisableUser(id)));
        Assert.Throws<BCException<User>>(() => Login(id, "secret"));

        Assert.Equal($"user-{id.ID}", Users[id]!.Name);
        // The refused login left no login record.
        Assert.Empty(Users[id]!.Logins);
    }
}
