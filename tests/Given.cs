/*
 * Setup helpers for the tests. All tests write to one event history and one UserProjection, so
 * each helper makes a new GUID-named user rather than reuse one, and parallel runs are off. The
 * static current user stays as last assigned until a helper or test sets it.
 */
using ALBELOR.ContextComponents.UserManagement.BC.User;
using ALBELOR.ContextComponents.UserManagement.BC.User.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public record CustomInfo(string Department) : ICustomUserInfo;

/// <summary>
/// Fresh users for each test, since the history is shared.
/// </summary>
public static class Given
{
    public static UserProjection Users => UserProjection.Instance;

    public static UserInfo Info(string firstName) => new(firstName, "Doe", "doe@example.org", "555-0100", "Example Ltd");

    public static AggregateID<User> User(string password = "secret")
    {
        AggregateID<User> id = new(Guid.NewGuid());
        CommandBus.Send(new RegisterUser(id, $"user-{id.ID}", password, Info("Jo"), new CustomInfo("Sales")));
        return id;
    }

    public static AggregateID<User> AdminLoggedIn()
    {
        UserProjection.CurrentUser = null;
        AggregateID<User> id = new(Guid.NewGuid());
        CommandBus.Send(new RegisterAdminUser(id, $"admin-{id.ID}", "secret"));
        UserProjection.CurrentUser = Users[id];
        return id;
    }

    /// <summary>
    /// An empty machine logs in without staying logged in, so no machine gets bound to the user.
    /// </summary>
    public static void Login(AggregateID<User> id, string password, string machine = "")
        => CommandBus.Send(new LoginUser(id, password, machine, "session", "10.0.0.1", StayLoggedIn: machine != "", AcceptAnyPassword: false));
}
