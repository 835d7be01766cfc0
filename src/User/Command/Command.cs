/*
 * Two commands that target a User aggregate, each passing its ID to the AggregateCommand base.
 */
using System.Text.Json.Serialization;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Command;

[method: JsonConstructor]
public record RegisterAdminUser(
    AggregateID<User> ID,
    string Name,
    string Password,
    ICustomUserInfo? CustomUserInfo = null
    ) : AggregateCommand<User>(ID);

/// <summary>
/// Self-registration also requires a repeated password and a UserInfo, while the custom info
/// defaults to null.
/// </summary>
[method: JsonConstructor]
public record SelfRegisterUser(
    AggregateID<User> ID,
    string Name,
    string Password,
    string RepeatPassword,
    UserInfo Info,
    ICustomUserInfo? CustomUserInfo = null
    ) : AggregateCommand<User>(ID);
