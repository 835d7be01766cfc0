/*
 * Decides which events a user aggregate emits for each user-management command and rebuilds the
 * state those decisions need by replaying events through Apply. Each On handler reads the private
 * flags and the stored password hash, checks its preconditions and yields events. The handlers
 * never change state themselves: only Apply, fed the resulting events, sets the flags.
 * Registration goes through the shared RegisterUser helper, so plain passwords are hashed before
 * they enter any event.
 */
#nullable enable

using System;
using System.Collections.Generic;
using ALBELOR.ES;
using ALBELOR.ContextComponents.UserManagement.BC.User.Command;
using Log = ALBELOR.Logging.Log;
using ALBELOR.ContextComponents.UserManagement.BC.User.Event;
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.UserManagement.BC.User
{
    /// <summary>
    /// The user aggregate
    /// </summary>
    public class User : AggregateRoot<User>
    {
        /// <summary>
        /// These four fields are written only in Apply and read by the handlers; they all start in
        /// the state of a user that does not exist yet.
        /// </summary>
        private bool IsExisting = false;
        private string PasswordHash = null!;
        private bool IsDisabled = false;
        private bool IsClosed = false;

        #region Command handlers

        /// <summary>
        /// Handlers are iterators, so their checks run only when the caller enumerates the result,
        /// not when On is called. This one yields two events: the registration, then a role set
        /// holding only the admin role.
        /// </summary>
        IEnumerable<IInfrastructureEvent> On(RegisterAdminUser cmd)
        {
            ValidationHelper.AssertNotNullOrEmpty(cmd.Name, cmd.ID);
            yield return RegisterUser(cmd.ID, cmd.Name, cmd.Password, null, cmd.CustomUserInfo);
            yield return new UserRolesSet(cmd.ID, new[] { Role.Role.AdminRoleID });
        }

        IEnumerable<IInfrastructureEvent> On(SelfRegisterUser cmd)
        {
            ValidationHelper.AssertNotNullOrEmpty(cmd.Name, cmd.ID);

            // A plain string comparison of the two entries, done before RegisterUser so a mismatch
            // produces no event.
            if (cmd.Password != cmd.RepeatPassword)
            {
                throw new BCException<User>(Translation.RepeatPasswordNoMatch, cmd.ID);
            }

            yield return RegisterUser(cmd.ID, cmd.Name, cmd.Password, cmd.Info, cmd.CustomUserInfo);
        }

        IEnumerable<IInfrastructureEvent> On(RegisterUser cmd)
        {
            ValidationHelper.AssertNotNullOrEmpty(cmd.Name, cmd.ID);
            yield return RegisterUser(cmd.ID, cmd.Name, cmd.Password, cmd.Info, cmd.CustomUserInfo);
        }

        /// <summary>
        /// Needs an existing, enabled user and the correct old password; checks run in order, so
        /// the old password is tested before the repeat.
        /// </summary>
        IEnumerable<IInfrastructureEvent> On(ChangeOwnUserPassword cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            // The old password is checked against the hash taken from the last UserRegistered or
            // UserPasswordChanged event.
            if (!PasswordHelper.IsPasswordMatch(cmd.OldPassword, PasswordHash))
            {
                throw new BCException<User>(Translation.OldPasswordNotCorrect, cmd.ID);
            }

            if (cmd.NewPassword != cmd.RepeatedNewPassword)
            {
                throw new BCException<User>(Translation.NewPasswordNoMatch, cmd.ID);
            }

            yield return new UserPasswordChanged(cmd.ID, PasswordHelper.HashAndSalt(cmd.NewPassword));
        }

        IEnumerable<IInfrastructureEvent> On(ChangeOwnUserPasswordWithToken cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            // The token is checked with a fixed purpose and the command's validity period; its
            // payload is discarded, so the old password is not needed on this path.
            if (!TokenHelper.IsValidToken<string>(cmd.Token, TokenHelper.ChangePasswordOrCreateLoginPurpose, cmd.ValidityPeriod, out _))
            {
                throw new BCException<User>(Translation.TokenInvalid, cmd.ID);
            }

            if (cmd.NewPassword != cmd.RepeatedNewPassword)
            {
                throw new BCException<User>(Translation.NewPasswordNoMatch, cmd.ID);
            }

            yield return new UserPasswordChanged(cmd.ID, PasswordHelper.HashAndSalt(cmd.NewPassword));
        }

        /// <summary>
        /// Unlike the own-password handlers, there is no enabled check and no old password or
        /// repeat check; only the default ID and existence are tested.
        /// </summary>
        IEnumerable<IInfrastructureEvent> On(ChangeUserPassword cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);

            yield return new UserPasswordChanged(cmd.ID, PasswordHelper.HashAndSalt(cmd.Password));
        }

        IEnumerable<IInfrastructureEvent> On(ChangeOwnUserInfo cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);

            yield return new UserInfoChanged(cmd.ID, cmd.Info);
        }

        IEnumerable<IInfrastructureEvent> On(ChangeUserInfo cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);

            yield return new UserInfoChanged(cmd.ID, cmd.Info);
        }

        IEnumerable<IInfrastructureEvent> On(ChangeUserCustomInfo cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);

            yield return new UserCustomInfoChanged(cmd.ID, cmd.Info);
        }

        IEnumerable<IInfrastructureEvent> On(SetUserRoles cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);

            yield return new UserRolesSet(cmd.ID, cmd.Roles);
        }

        IEnumerable<IInfrastructureEvent> On(LoginUser cmd)
        {
            ValidationHelper.AssertNotDefault<User>(cmd.ID);
            ValidationHelper.AssertExists(IsExisting, cmd.ID);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            // With AcceptAnyPassword set, the hash comparison is skipped entirely and any password
            // is accepted.
            if (!cmd.AcceptAnyPassword && !PasswordHelper.IsPasswordMatch(cmd.Password, PasswordHash))
            {
                throw new BCException<User>(Translation.IncorrectPassword, cmd.ID);
            }


            yield return new UserLoggedIn(cmd.ID, cmd.Machine, cmd.Session, cmd.IpAddress, cmd.StayLoggedIn);
        }

        IEnumerable<IInfrastructureEvent> On(LogoutUser cmd)
        {
            // One helper receives the ID and both the existing and closed flags, so a removed user
            // cannot log out.
            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, IsClosed);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            yield return new UserLoggedOut(cmd.ID, cmd.Machine, cmd.Session);
        }

        IEnumerable<IInfrastructureEvent> On(RemoveUserAutoLogin cmd)
        {
            // A null machine ends the sequence before any validation, so the command yields no
            // event and raises no error even for an unknown user.
            if (cmd.Machine == null) yield break;

            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, IsClosed);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            yield return new UserAutoLoginRemoved(cmd.ID, cmd.Machine);
        }

        IEnumerable<IInfrastructureEvent> On(DisableUser cmd)
        {
            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, IsClosed);
            ValidationHelper.AssertEnabled(!IsDisabled, cmd.ID);

            yield return new UserDisabled(cmd.ID);
        }

        IEnumerable<IInfrastructureEvent> On(EnableUser cmd)
        {
            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, IsClosed);
            // AssertNotEnabled is given the enabled state, so enabling a user that is already
            // enabled is rejected.
            ValidationHelper.AssertNotEnabled(!IsDisabled, cmd.ID);

            yield return new UserEnabled(cmd.ID);
        }

        IEnumerable<IInfrastructureEvent> On(RemoveUser cmd)
        {
            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, IsClosed);
            yield return new UserRemoved(cmd.ID, cmd.Reason);
        }

        IEnumerable<IInfrastructureEvent> On(UnRemoveUser cmd)
        {
            // The closed flag is passed inverted, so the check that blocks closed users elsewhere
            // here requires the user to be removed already.
            ValidationHelper.AssertNotDefaultExistsAndNotClosed<User>(cmd.ID, IsExisting, !IsClosed);
            yield return new UserUnRemoved(cmd.ID);
        }

        /// <summary>
        /// Checks for a default ID, an existing user and an empty name, then hashes and salts the
        /// password so only the hash reaches the event and, through Apply, PasswordHash.
        /// </summary>
        IInfrastructureEvent RegisterUser(AggregateID<User> id, string name, string password, UserInfo? info, ICustomUserInfo? customUserInfo)
        {
            ValidationHelper.AssertNotDefault(id);
            ValidationHelper.AssertDoesNotExists(IsExisting, id);
            ValidationHelper.AssertNotNullOrEmpty(name, id);

            return new UserRegistered(id, name, PasswordHelper.HashAndSalt(password), info, customUserInfo);
        }

        #endregion

        /// <summary>
        /// Apply the given event to the aggregate.
        /// </summary>
        public override void Apply(MQ.IEvent @event)
        {
            // Event order matters: UserRegistered must be applied first, since it sets ID and
            // IsExisting, which every later handler checks.
            switch (@event)
            {
                case UserRegistered e:
                    ID = e.ID;
                    IsExisting = true;
                    PasswordHash = e.HashedPassword;
                    break;

                case UserPasswordChanged e:
                    PasswordHash = e.HashedPassword;
                    break;

                // These events are recorded but leave no state on the aggregate, so handlers
                // cannot base decisions on info, roles or logins.
                case UserInfoChanged:
                case UserCustomInfoChanged:
                case UserRolesSet:
                case UserLoggedIn:
                case UserLoggedOut:
                case UserAutoLoginRemoved:
                case PasswordResetRequested:
                    //currently no action needed
                    break;


                case UserDisabled:
                    IsDisabled = true;
                    break;

                case UserEnabled:
                    IsDisabled = false;
                    break;

                case UserRemoved:
                    IsClosed = true;
                    break;

                case UserUnRemoved:
                    IsClosed = false;
                    break;

                default:
                    // The message is the event's full type name plus its ID when it is an
                    // aggregate event; otherwise the ID part is empty.
                    string error = $"{@event.GetType().FullName} {(@event as IAggregateEvent)?.ID}";
                    Log.Error(error);
                    // Unrecognized events are logged and then thrown, so replaying a stream with a
                    // new event type fails until a case is added.
                    throw new NotImplementedException(error);
            }
        }

        /// <summary>
        /// Each entry is built from an English and a German text and serves as a message for the
        /// BCException thrown by the handlers.
        /// </summary>
        private static class Translation
        {
            public static InternationalString UsernameTaken = InternationalString.T("Username is already taken.", "Benutzername ist bereits vergeben.");
            public static InternationalString RepeatPasswordNoMatch = InternationalString.T("Repeated password does not match.", "Kennwort stimmt nicht überein.");
            public static InternationalString OldPasswordNotCorrect = InternationalString.T("Old password is not correct.", "Altes Password ist nicht korrekt.");
            public static InternationalString TokenInvalid = InternationalString.T("Token invalid.", "Token ungültig.");
            public static InternationalString NewPasswordNoMatch = InternationalString.T("Repeated new password does not match with new password.", "Wiederholtes neues Passwort stimmt nicht mit dem neuen Passwort überein.");
            public static InternationalString IncorrectPassword = InternationalString.T("Incorrect Password.", "Falsches Passwort.");
        }
    }
}
