/*
 * Builds a family of id types on BrarezaGuid for class ids. NSClassGuid adds a shared read-only
 * empty instance and one constructor per base constructor, and each subclass below repeats that
 * constructor set, forwarding through NSClassGuid to BrarezaGuid. The subclasses add no data or
 * behaviour apart from the empty instance in TaskEditControlClassGuid. What they add is a distinct
 * type, so a parameter typed as one of them accepts only that kind of id or a subclass of it. Only
 * NSClassGuid and TaskEditControlClassGuid carry the inlining attributes on their members.
 */
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.Common
{
    /// <summary>
    /// Contains static propertied used for getting classId related to Notification Server classes.
    /// </summary>
    /// <see cref="NSConstants"/>
    [System.Serializable]
    public class NSClassGuid : DotNetLib.BrarezaGuid
    {
        /// <summary>
        /// Empty guid to be used for re-setting fields
        /// </summary>
        private static readonly NSClassGuid _empty = new NSClassGuid(System.Guid.Empty) { IsReadOnly = true };

        /// <summary>
        /// Returns the one shared instance on every call, created by the static field initializer
        /// before first use. Reached through a subclass name, it still returns this NSClassGuid
        /// object, not an instance of that subclass.
        /// </summary>
        public static NSClassGuid EmptyClass
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _empty; }
        }


        /// <summary>
        /// Leaves all setup to the parameterless base constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSClassGuid() { }
        /// <summary>
        /// Each constructor from here on passes its arguments unchanged to the base constructor
        /// with the same parameter list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public  NSClassGuid(System.Guid guid) : base(guid) { }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public   NSClassGuid(string g) : base(g) { }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public  NSClassGuid(byte[] b) : base(b) { }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public  NSClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }
        /// <summary>
        /// This class checks none of its constructor arguments itself; whatever checking happens is
        /// in the base constructors.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public  NSClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }

    /// <summary>
    /// Guid for TaskInstanceDetailControl class
    /// </summary>
    [System.Serializable]
    public class TaskInstanceDetailControlClassGuid : NSClassGuid
    {
        /// <summary>
        /// Every constructor here forwards to the matching NSClassGuid constructor, which passes on
        /// to BrarezaGuid; none of them has the inlining attributes.
        /// </summary>
        public TaskInstanceDetailControlClassGuid() { }
        public TaskInstanceDetailControlClassGuid(System.Guid guid) : base(guid) { }
        public TaskInstanceDetailControlClassGuid(string g) : base(g) { }
        public TaskInstanceDetailControlClassGuid(byte[] b) : base(b)  { }
        public TaskInstanceDetailControlClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }
        public TaskInstanceDetailControlClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }

    /// <summary>
    /// Guid for TaskChildInstanceStatus class
    /// </summary>
    [System.Serializable]
    public class TaskChildInstanceStatusClassGuid : NSClassGuid
    {
        /// <summary>
        /// Same forwarding pattern as the class above, giving child instance status class ids a
        /// type of their own.
        /// </summary>
        public TaskChildInstanceStatusClassGuid() { }
        public TaskChildInstanceStatusClassGuid(System.Guid guid) : base(guid) { }
        public TaskChildInstanceStatusClassGuid(string g) : base(g) { }
        public TaskChildInstanceStatusClassGuid(byte[] b) : base(b)  { }
        public TaskChildInstanceStatusClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }
        public TaskChildInstanceStatusClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }

    /// <summary>
    /// Guid for TaskChildInstance grid
    /// </summary>
    [System.Serializable]
    public class TaskChildInstanceGridClassGuid : NSClassGuid
    {
        /// <summary>
        /// Same forwarding pattern again; a value of this type is still an NSClassGuid wherever one
        /// is expected.
        /// </summary>
        public TaskChildInstanceGridClassGuid() { }
        public TaskChildInstanceGridClassGuid(System.Guid guid) : base(guid) { }
        public TaskChildInstanceGridClassGuid(string g) : base(g) { }
        public TaskChildInstanceGridClassGuid(byte[] b) : base(b)  { }
        public TaskChildInstanceGridClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }
        public TaskChildInstanceGridClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }

    /// <summary>
    /// Guid for TaskStatusControlClass
    /// </summary>
    [System.Serializable]
    public class TaskStatusControlClassGuid : NSClassGuid
    {
        /// <summary>
        /// Same forwarding pattern; this type has no empty instance of its own, so only the
        /// inherited NSClassGuid one is reachable from it.
        /// </summary>
        public TaskStatusControlClassGuid() { }
        public TaskStatusControlClassGuid(System.Guid guid) : base(guid) { }
        public TaskStatusControlClassGuid(string g) : base(g)  { }
        public TaskStatusControlClassGuid(byte[] b) : base(b) { }
        public TaskStatusControlClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }
        public TaskStatusControlClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }

    /// <summary>
    /// Guid for TaskEditControl class
    /// </summary>
    [System.Serializable]
    public class TaskEditControlClassGuid : NSClassGuid
    {
        /// <summary>
        /// Empty guid to be used for re-setting fields
        /// </summary>
        private static readonly TaskEditControlClassGuid _empty = new TaskEditControlClassGuid(System.Guid.Empty) { IsReadOnly = true };

        /// <summary>
        /// Returns a shared empty instance typed as this class, built through the NSClassGuid(Guid)
        /// constructor. The inherited EmptyClass would return the NSClassGuid instance instead, a
        /// different object of a different type.
        /// </summary>
        public static TaskEditControlClassGuid EmptyTaskEditControlClassGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _empty; }
        }

        /// <summary>
        /// These constructors mirror those of NSClassGuid and forward to them unchanged, marked for
        /// inlining like the base ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid(System.Guid guid) : base(guid) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid(string g) : base(g) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid(byte[] b)  : base(b) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskEditControlClassGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }
}
