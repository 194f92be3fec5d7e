/*
 * Holds one shared PrivilegePermission for each of five security privileges. Each one pairs a
 * SecurityPrivilegeConstant value with a display name and is built once, when the class is first
 * used. Read-only static properties hand back those same instances, so every caller that asks for
 * a given privilege gets one object and not a fresh copy. The getters do nothing but return a
 * field and are marked for inlining, so reading a permission costs about as much as reading the
 * field.
 */
using System.Runtime.CompilerServices;

namespace Brareza.NS.Security.AccountManagement
{
    /// <summary>
    /// Internal and static, so nothing outside this assembly can reach these objects and no
    /// instance can be made; callers use the properties below.
    /// </summary>
    internal static class SecurityObjects
    {
        /// <summary>
        /// Static readonly fields are set by the type initializer before first use and cannot be
        /// reassigned, so the instances stay fixed for the life of the process.
        /// </summary>
        private static readonly PrivilegePermission _viewSecurity = new PrivilegePermission(
            new Privilege(SecurityPrivilegeConstant.ViewSecurity, "View Security"));

        private static readonly PrivilegePermission _modifySecurity = new PrivilegePermission(
            new Privilege(SecurityPrivilegeConstant.ChangeSecurity, "Change Security"));

        private static readonly PrivilegePermission _manageHierarchy = new PrivilegePermission(
            new Privilege(SecurityPrivilegeConstant.ManageHierarchy, "Manage Hierarchy"));

        /// <summary>
        /// Managing replication and triggering it right away are kept as separate privileges, so
        /// each is checked on its own.
        /// </summary>
        private static readonly PrivilegePermission _manageHierarchyReplication = new PrivilegePermission(
            new Privilege(SecurityPrivilegeConstant.ManageHierarchyReplication, "Manage Hierarchy Replication"));

        private static readonly PrivilegePermission _replicateNow = new PrivilegePermission(
            new Privilege(SecurityPrivilegeConstant.ReplicateNow, "Replicate Now"));

        /// <summary>
        ///     The permission required to view security settings.
        ///     Value: <see cref="SecurityPrivilegeConstant.ViewSecurity">ViewSecurity</see>.
        /// </summary>
        public static PrivilegePermission ViewSecurity
        {
            // Both attributes only shape inlining, including across assembly and native-image
            // boundaries; removing them changes speed, never the returned object.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _viewSecurity; }
        }

        /// <summary>
        ///     The permission required to change security settings.
        ///     Value: <see cref="SecurityPrivilegeConstant.ChangeSecurity">ChangeSecurity</see>.
        /// </summary>
        public static PrivilegePermission ModifySecurity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _modifySecurity; }
        }

        /// <summary>
        ///     The permission required to manage the hierarchy.
        ///     Value: <see cref="SecurityPrivilegeConstant.ManageHierarchy">ManageHierarchy</see>.
        /// </summary>
        public static PrivilegePermission ManageHierarchy
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _manageHierarchy; }
        }

        /// <summary>
        ///     The permission required to manage hierarchy replication.
        ///     Value: <see cref="SecurityPrivilegeConstant.ManageHierarchyReplication">ManageHierarchyReplication</see>.
        /// </summary>
        public static PrivilegePermission ManageHierarchyReplication
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _manageHierarchyReplication; }
        }

        /// <summary>
        ///     The permission required to start replication immediately.
        ///     Value: <see cref="SecurityPrivilegeConstant.ReplicateNow">ReplicateNow</see>.
        /// </summary>
        public static PrivilegePermission ReplicateNow
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _replicateNow; }
        }
    }
}
