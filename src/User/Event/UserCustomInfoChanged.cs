/*
 * Event recording a user's new custom information object, or null.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

public record UserCustomInfoChanged(AggregateID<User> ID, ICustomUserInfo? Info)
  : AggregateEvent<User>(ID);
