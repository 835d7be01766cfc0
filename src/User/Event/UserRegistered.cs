/*
 * Event creating a user with a name, password hash, optional info and optional custom info.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

public record UserRegistered(AggregateID<User> ID, string Name, string HashedPassword, UserInfo? Info, ICustomUserInfo? CustomUserInfo = null)
  : AggregateEvent<User>(ID);
