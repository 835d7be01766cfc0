using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

/// <summary>
/// Replaces the custom info entirely; null clears it.
/// </summary>
public record UserCustomInfoChanged(AggregateID<User> ID, ALBELOR.ContextComponents.UserManagement.BC.User.ICustomUserInfo? Info)
  : AggregateEvent<User>(ID);
