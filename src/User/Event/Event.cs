/*
 * Event records for a User aggregate covering session logins and logouts, auto-login, enabling,
 * removal and its reversal, plus one infrastructure event that requests a password reset. Each
 * event passes its ID to a generic base, and its primary constructor is marked for JSON
 * deserialization.
 */
using System.Text.Json.Serialization;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

#region AggregateEvents

[method: JsonConstructor]
public record UserLoggedIn(AggregateID<User> ID, string Machine, string Session, string IpAddress, bool StayLoggedIn) : AggregateEvent<User>(ID);

/// <summary>
/// Logout names both the machine and the session, while auto-login removal names only the machine.
/// </summary>
[method: JsonConstructor]
public record UserLoggedOut(AggregateID<User> ID, string Machine, string Session) : AggregateEvent<User>(ID);

[method: JsonConstructor]
public record UserAutoLoginRemoved(AggregateID<User> ID, string Machine) : AggregateEvent<User>(ID);

[method: JsonConstructor]
public record UserDisabled(AggregateID<User> ID) : AggregateEvent<User>(ID);

[method: JsonConstructor]
public record UserEnabled(AggregateID<User> ID) : AggregateEvent<User>(ID);

[method: JsonConstructor]
public record UserRemoved(AggregateID<User> ID, string Reason) : AggregateEvent<User>(ID);

[method: JsonConstructor]
public record UserUnRemoved(AggregateID<User> ID) : AggregateEvent<User>(ID);

// infrastructure events

[method: JsonConstructor]
public record PasswordResetRequested(AggregateID<User> ID, string Email) : InfrastructureEvent<User>(ID);

#endregion AggregateEvents
