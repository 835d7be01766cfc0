/*
 * Builds an in-memory read model of users from user events. Registration, profile, role, login and
 * status events update a dictionary of entries keyed by user ID. A second dictionary maps a
 * machine ID to the user kept logged in on that machine. A debug admin entry is seeded at
 * construction, passes every permission check and is left out of the user lists. Permission checks
 * resolve the user's role IDs through the role projection.
 */
using ALBELOR.ContextComponents.UserManagement.BC.Role;
using ALBELOR.ContextComponents.UserManagement.BC.Role.Event;
using ALBELOR.ContextComponents.UserManagement.BC.User;
using ALBELOR.ContextComponents.UserManagement.BC.User.Event;
using ALBELOR.ES;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.UserManagement.BC.User;
#pragma warning disable CA1724

public class UserProjection : Projection<UserProjection>
{
  public const StringComparison NameComparison = StringComparison.OrdinalIgnoreCase;

  #region CurrentUser
  /// <summary>
  /// Per-thread: a value set on one thread is not seen by other threads, and each new thread starts
  /// with null.
  /// </summary>
  [ThreadStatic]
  private static UserEntry? _CurrentUser;
  public static UserEntry? CurrentUser
  {
    get => _CurrentUser;
    set => _CurrentUser = value;
  }
  #endregion

  // Aufbau des States
  public IEnumerable<UserEntry> AllUsers => Users.Values.Where(u => u.UserID != DebugAdminID); 
  /// <summary>
  /// Disabled here means disabled but not removed; these lists skip the debug admin, while the ID
  /// indexer and Count include it.
  /// </summary>
  public IEnumerable<UserEntry> DisabledUsers => OpenUsers.Where(c => c.IsDisabled);
  public IEnumerable<UserEntry> ClosedUsers => AllUsers.Where(c => c.IsRemoved);
  public IEnumerable<UserEntry> OpenUsers => AllUsers.Where(c => !c.IsRemoved);
  public IEnumerable<UserEntry> EnabledUsers => OpenUsers.Where(c => !c.IsDisabled);

  public UserEntry? this[AggregateID<User> id] => Users.GetValueOrDefault(id);
  /// <summary>
  /// Matches case-insensitively by ordinal rules and only among enabled, unremoved users, so it may
  /// yield zero or several entries.
  /// </summary>
  public IEnumerable<UserEntry> GetUsersByLoginName(string name) => EnabledUsers.Where(item => string.Equals(item.Name, name, NameComparison));

  /// <summary>
  /// Counts the debug admin too, so with two registered users this is 3.
  /// </summary>
  public int Count => Users.Count;

  /// <summary>
  /// Liefert die ID der Person, die für die angegebene Server-Machine eingeloggt ist.
  /// </summary>
  public AggregateID<User> this[string machineID] => string.IsNullOrWhiteSpace(machineID) ? default : MachineAssignment.GetValueOrDefault(machineID);

  private readonly Dictionary<AggregateID<User>, UserEntry> Users = [];
  /// <summary>
  /// Maps a machine ID to the user kept logged in on it; one user may hold several machines.
  /// </summary>
  private readonly Dictionary<string, AggregateID<User>> MachineAssignment = [];

  /// <summary>
  /// Seeds the debug admin, so a registration reusing its ID would make Dictionary.Add throw.
  /// </summary>
  public UserProjection()
  {
    var admin = new DebugAdminEntry();
    Users.Add(admin.UserID, admin);
 }
 
  #region On

  void On(UserRegistered @event)
  {
    // Add throws if the same user ID is registered twice.
    Users.Add(@event.ID, new UserEntry(@event.ID, @event.Timestamp, @event.Name, @event.Info, @event.CustomUserInfo)); 
  }
  void On(UserPasswordChanged @event)
  {
    // Drops every stay-logged-in machine of this user; ToArray is needed because removing entries
    // while enumerating the dictionary throws.
    foreach (var u in MachineAssignment.Where(kvp => kvp.Value == @event.ID).ToArray())
      MachineAssignment.Remove(u.Key);
  }
  /// <summary>
  /// These handlers throw KeyNotFoundException for a user ID that was never registered.
  /// </summary>
  void On(UserInfoChanged @event) => Users[@event.ID].Info = @event.Info;
  void On(UserCustomInfoChanged @event) => Users[@event.ID].CustomInfo = @event.Info;
  void On(UserRolesSet @event) => Users[@event.ID].RoleIDs = @event.Roles;

  void On(UserLoggedIn @event)
  {
    // Only persistent logins that name a machine get an assignment, and a later one on the same
    // machine replaces the user.
    if (@event is { StayLoggedIn: true, Machine: not null })
    {
      MachineAssignment[@event.Machine] = @event.ID;
    }
    Users[@event.ID]._Logins[@event.IpAddress ?? "0.0.0.0"] = new UserEntry.Login(@event.Machine, @event.Session, @event.IpAddress, @event.Timestamp);

  }
  void On(UserLoggedOut @event)
  {
    // Removes the machine's assignment whichever user holds it.
    if (@event.Machine != null)
      MachineAssignment.Remove(@event.Machine);
  }
  void On(UserAutoLoginRemoved @event)
  {
    if (@event.Machine != null)
      MachineAssignment.Remove(@event.Machine);
  }
  
  void On(UserDisabled @event) => Users[@event.ID].IsDisabled = true;
  void On(UserEnabled @event) => Users[@event.ID].IsDisabled = false;
  void On(UserRemoved @event) => Users[@event.ID].IsRemoved = true;
  void On(UserUnRemoved @event) => Users[@event.ID].IsRemoved = false;

  #endregion

  private static readonly AggregateID<User> DebugAdminID = new(Guid.Parse("00000000-0000-0000-0000-000000000db6"));

  public class DebugAdminEntry : UserEntry
  {
    /// <summary>
    /// Fixed registration date, with no info, roles or logins.
    /// </summary>
    public DebugAdminEntry() :base(DebugAdminID, new DateOnly(2000, 1, 1).ToOffset(), "DbgAdmin", null, null)
    {
    }
    /// <summary>
    /// Passes every permission check without needing any roles.
    /// </summary>
    public override bool HasPermission(BasePermission permission) => true;
  }
  public class UserEntry
  {
    public UserEntry(AggregateID<User> id, DateTimeOffset registeredAt, string name, UserInfo? info, ICustomUserInfo? customUserInfo)
    {
      UserID = id;
      RegisteredAt = registeredAt;
      Name = name;
      Info = info;
      CustomInfo = customUserInfo;
      _Logins = [];
    }

    // Aufbau des States
    public AggregateID<User> UserID { get; }
    public DateTimeOffset RegisteredAt { get; }
    public string Name { get; }
    public UserInfo? Info { get; internal set; }
    public ICustomUserInfo? CustomInfo { get; internal set; }
    public AggregateID<Role.Role>[]? RoleIDs { get; internal set; }
    internal Dictionary<string, Login> _Logins { get; }
    /// <summary>
    /// Newest login first.
    /// </summary>
    public IEnumerable<Login> Logins => _Logins.Values.OrderByDescending(l => l.LastLogin);
    public bool IsDisabled { get; internal set; }
    public bool IsRemoved { get; internal set; }

    /// <summary>
    /// Null roles grant nothing; otherwise any one role that exists in the role projection, is
    /// neither closed nor disabled, and grants the permission suffices. Example: with roles A and
    /// B, A disabled and B granting it, the result is true.
    /// </summary>
    public virtual bool HasPermission(BasePermission permission) => RoleIDs is null ? false : RoleIDs
      .Select(id => RoleProjection.Instance[id]).Any(r => r is not null
                                        && !r.IsClosed
                                        && !r.IsDisabled
                                        && r.HasPermission(permission));
    /// <summary>
    /// Checks direct membership only, ignoring whether the role is closed or disabled.
    /// </summary>
    public bool HasRole(AggregateID<Role.Role> roleID) => RoleIDs is not null && RoleIDs.Contains(roleID);
    public bool HasRole(RoleProjection.RoleEntry roleEntry) => HasRole(roleEntry.RoleID);

    /// <summary>
    /// Holds the machine, session, IP and time of one login as taken from the login event.
    /// </summary>
    public class Login
    {
      public string? MachineID { get; }
      public string? Session { get; }
      public string? IPAddress { get; }
      public DateTimeOffset LastLogin { get; }

      public Login(string? machineID, string? session, string? ipAddress, DateTimeOffset lastLogin)
      {
        MachineID = machineID;
        Session = session;
        IPAddress = ipAddress;
        LastLogin = lastLogin;
      }
    }
  }
}
#pragma warning restore CA1724
