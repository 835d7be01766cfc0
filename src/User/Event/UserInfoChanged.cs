/*
 * Event carrying a user's replacement profile information, which may be null.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

public record UserInfoChanged(AggregateID<User> ID, UserInfo? Info)
  : AggregateEvent<User>(ID);
