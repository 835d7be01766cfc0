/*
 * Models named permissions whose equality rests only on their name string. Subclasses publish
 * permissions as public static properties, like ManageUsers here. AllPermissions<T> collects them
 * by reflection once per type and caches the array for later calls.
 */
using System.Collections.Concurrent;

namespace ALBELOR.ContextComponents.UserManagement.BC;

using ES;

public class BasePermission : ITransferObject
{
    public string Permission { get; init; }


    protected BasePermission() { }

    protected BasePermission(string permission) => Permission = permission;

    private static readonly ConcurrentDictionary<Type, BasePermission[]> AllPermissionsCache = new();
    /// <summary>
    /// Each access builds a new instance, so comparing permissions relies on the name-based
    /// equality below rather than reference identity.
    /// </summary>
    public static BasePermission ManageUsers => new ("ManageUsers");
    public static BasePermission ManageRoles => new ("ManageRoles");

    public static IEnumerable<BasePermission> AllPermissions<T>() where T : BasePermission
    {
        if (AllPermissionsCache.TryGetValue(typeof(T), out BasePermission[]? cachedPermissions))
        {
            return cachedPermissions;
        }
        // The lock lets only one thread build the array for a type, and the second lookup returns
        // a result stored while this thread waited.
        lock (AllPermissionsCache)
        {
            if (AllPermissionsCache.TryGetValue(typeof(T), out cachedPermissions))
            {
                return cachedPermissions;
            }
            // FlattenHierarchy includes inherited public static properties, so AllPermissions of a
            // subclass also yields ManageUsers and ManageRoles.
            BasePermission[] setOfPermissions =
                typeof(T)
                .GetProperties(
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.Static
                    | System.Reflection.BindingFlags.FlattenHierarchy)
                .Where(p => p.PropertyType.IsAssignableTo(typeof(BasePermission)))
                .Select(p => p.GetValue(null)).OfType<BasePermission>()
                .ToArray();

            AllPermissionsCache.TryAdd(typeof(T), setOfPermissions);

            return setOfPermissions;
        }
    }
    
    /// <summary>
    /// Hashing only the name keeps hash codes consistent with Equals, so equal permissions match as
    /// set or dictionary keys.
    /// </summary>
    public override int GetHashCode() => Permission.GetHashCode();

    public override bool Equals(Object? obj)
    {
        if (obj is BasePermission other)
        {
            return Permission == other.Permission;
        }
        // Any object that is not a permission, including null, falls back to reference equality
        // and so compares unequal.
        return base.Equals(obj);
    }
    public static bool operator==(BasePermission? p1, BasePermission? p2)
    {
        if (p1 is null)
        {
            if (p2 is null)
            {
                return true;
            }
            return false;
        }
        return p1.Equals(p2);
    }
    public static bool operator!=(BasePermission? p1, BasePermission? p2) => !(p1 == p2);

    public override string ToString() => Permission;
}
