/*
 * Read model of all roles, keyed by role ID and kept current by one On handler per role event. The
 * constructor seeds an admin entry that grants every permission, so that role is present before
 * any event arrives. Enumerating the projection yields only enabled, open roles, while AllRoles,
 * Filter, Count and the indexer also see closed or disabled roles as their own conditions allow.
 */
using ALBELOR.ContextComponents.UserManagement.BC.Role.Event;
using ALBELOR.ES;
using ALBELOR.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using static ALBELOR.ES.ValidationHelper;

namespace ALBELOR.ContextComponents.UserManagement.BC.Role
{
    public class RoleProjection : Projection<RoleProjection>, IEnumerable<RoleProjection.RoleEntry>
    {
        private readonly Dictionary<AggregateID<Role>, RoleEntry> Roles = new Dictionary<AggregateID<Role>, RoleEntry>();

        public IEnumerable<RoleEntry> AllRoles
            => Roles.Values;

        /// <summary>
        /// Each null argument leaves that criterion unchecked; for example Filter(true, false,
        /// null) returns roles that are enabled and not closed, admin included.
        /// </summary>
        public IEnumerable<RoleEntry> Filter(
            bool? enabled, 
            bool? closed,
            bool? adminRole)
        {
            return Roles.Values.Where(r =>
            {
                bool enabledMatches = false;
                bool closedMatches = false;
                bool adminRoleMatches = false;

                if (enabled == null || enabled.Value == !r.IsDisabled)
                    enabledMatches = true;

                if (closed == null || closed.Value == r.IsClosed)
                    closedMatches = true;

                if (adminRole == null || adminRole.Value == (r.RoleID == Role.AdminRoleID))
                    adminRoleMatches = true;

                return enabledMatches && closedMatches && adminRoleMatches;
            });
        }

        public IEnumerable<RoleEntry> EnabledRoles
            => Roles.Values.Where(c => !c.IsDisabled && !c.IsClosed);

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public RoleEntry this[AggregateID<Role> id]
            => Roles.GetValueOrDefault(id);

        public RoleProjection()
        {
            Roles.Add(Role.AdminRoleID, new AdminRoleEntry());
        }

        IEnumerator<RoleEntry> IEnumerable<RoleEntry>.GetEnumerator()
           => EnabledRoles.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
           => EnabledRoles.GetEnumerator();

        /// <summary>
        /// Counts disabled roles too, unlike enumeration; only closed roles are left out.
        /// </summary>
        public int Count
            => Roles.Values.Where(r => !r.IsClosed).Count();

        /// <summary>
        /// Starts from the enumerator, which already drops disabled and closed roles.
        /// </summary>
        public IEnumerable<RoleEntry> GetActiveRoles()
            => this.Where(r => !r.IsDisabled);

        void On(RoleOpened @event)
        {
            // Add throws if the ID is already present, including the seeded admin ID.
            Roles.Add(@event.ID, new RoleEntry(@event.ID, @event.Name, @event.Permissions));
        }
        void On(RoleChanged @event)
        {
            // The dictionary indexer throws KeyNotFoundException if no RoleOpened was projected
            // for this ID; the same holds for the handlers below.
            var role = Roles[@event.ID];
            role.Name = @event.Name;
            role.Permissions = @event.Permissions;
        }

        void On(RoleDisabled @event)
        {
            Roles[@event.ID].IsDisabled = true;
        }

        void On(RoleEnabled @event)
        {
            Roles[@event.ID].IsDisabled = false;
        }

        void On(RoleClosed @event)
        {
            Roles[@event.ID].IsClosed = true;
        }

        /// <summary>
        /// Carries an empty permission array, yet HasPermission answers true for any permission.
        /// </summary>
        public class AdminRoleEntry : RoleEntry
        {
            public AdminRoleEntry() :
                base(Role.AdminRoleID, "Admin", new BasePermission[0])
            {

            }

            public override bool HasPermission(BasePermission permission)
            {
                return true;
            }

        }

        public class RoleEntry
        {
            public AggregateID<Role> RoleID { get; }
            public string Name { get; internal set; }
            public BasePermission[] Permissions { get; internal set; }
            public bool IsDisabled { get; internal set; } = false;
            public bool IsClosed { get; internal set; } = false;

            public RoleEntry(
                AggregateID<Role> id,
                string name,
                BasePermission[] permissions)
            {
                RoleID = id;
                Name = name;
                Permissions = permissions;
            }

            public virtual bool HasPermission(BasePermission permission)
            {
                // Uses LINQ Contains with default equality over the role's permission array.
                return Permissions.Contains(permission);
            }
        }
    }
}
