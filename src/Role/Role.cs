/*
 * Role aggregate that turns role commands into events and folds applied events into three state
 * flags. Each command handler first rejects the fixed admin role ID, then checks existence,
 * enabled or closed state, and yields a single event built from the command's fields. Apply is the
 * only place the flags change, so a handler sees earlier events only once they have been applied.
 */
using ALBELOR.ContextComponents.UserManagement.BC.Role.Event;
using ALBELOR.ES;
using ALBELOR.Logging;
using ALBELOR.MQ;
using System;
using System.Collections.Generic;

using static ALBELOR.ES.ValidationHelper;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role
{
    public class Role : AggregateRoot<Role>
    {
        /// <summary>
        /// Fixed ID of the built-in admin role; RoleProjection seeds an all-permissions entry under
        /// the same ID.
        /// </summary>
        public static readonly AggregateID<Role> AdminRoleID = new AggregateID<Role>(Guid.Parse("15334911-f6bb-40c7-85ba-52b873af0114"));

        /// <summary>
        /// State tracked from applied events; name and permissions are not kept here.
        /// </summary>
        private bool IsExisting = false;
        private bool IsDisabled = false;
        private bool IsClosed = false;

        IEnumerable<IInfrastructureEvent> On(Command.OpenRole cmd)
        {
            // Handlers are iterators, so these checks run only when the returned sequence is
            // enumerated, not when On is called.
            CheckAdminRoleID(cmd.ID);
            AssertDoesNotExists(IsExisting, cmd.ID);
            AssertNotNullOrEmpty(cmd.Name, cmd.ID);

            yield return new RoleOpened(
                ID: cmd.ID,
                Name: cmd.Name,
                Permissions: cmd.Permissions
                );
        }

        IEnumerable<IInfrastructureEvent> On(Command.ChangeRole cmd)
        {
            CheckAdminRoleID(cmd.ID);
            AssertExists(IsExisting, cmd.ID);
            AssertNotNullOrEmpty(cmd.Name, cmd.ID);

            yield return new RoleChanged(
                ID: cmd.ID,
                Name: cmd.Name,
                Permissions: cmd.Permissions
                );
        }
        IEnumerable<IInfrastructureEvent> On(Command.DisableRole cmd)
        {
            CheckAdminRoleID(cmd.ID);
            AssertExists(IsExisting, cmd.ID);
            // Passes the enabled state, which is true while the role has not been disabled.
            AssertEnabled(!IsDisabled, cmd.ID);

            yield return new RoleDisabled(
                 ID: cmd.ID
                );
        }

        IEnumerable<IInfrastructureEvent> On(Command.EnableRole cmd)
        {
            CheckAdminRoleID(cmd.ID);
            AssertExists(IsExisting, cmd.ID);
            AssertNotEnabled(!IsDisabled, cmd.ID);

            yield return new RoleEnabled(
                 ID: cmd.ID
                );
        }

        IEnumerable<IInfrastructureEvent> On(Command.CloseRole cmd)
        {
            CheckAdminRoleID(cmd.ID);
            AssertNotDefaultExistsAndNotClosed(cmd.ID, IsExisting, IsClosed);

            yield return new RoleClosed(
                ID: cmd.ID,
                Reason: cmd.Reason
            );
        }

        /// <summary>
        /// Every command handler calls this first, so no command here can open, change, disable,
        /// enable or close the admin role.
        /// </summary>
        private void CheckAdminRoleID(AggregateID<Role> id)
        {
            if (id == AdminRoleID)
                throw new BCException<Role>("Admin role can not be edited.", id);
        }


        public override void Apply(IEvent @event)
        {
            switch (@event)
            {
                // Name and permissions are not tracked, so a change needs no state update.
                case RoleChanged: break;
                case RoleOpened open:
                    ID = open.ID;
                    IsExisting = true;
                    break;
                case RoleEnabled: IsDisabled = false; break;
                case RoleDisabled: IsDisabled = true; break;
                case RoleClosed: IsClosed = true; break;
                default:
                    // The message holds the event's full type name plus its aggregate ID when it
                    // is an IAggregateEvent, otherwise nothing after the space.
                    string err = $"{@event.GetType().FullName} {(@event as IAggregateEvent)?.ID}";
                    Log.Error(err);
                    throw new NotImplementedException(err);
            }
        }
    }
}
