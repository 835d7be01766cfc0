/*
 * Event recording a user's new password hash; the projection clears their auto-logins.
 */
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User.Event;

public record UserPasswordChanged(AggregateID<User> ID, string HashedPassword)
  : AggregateEvent<User>(ID);
