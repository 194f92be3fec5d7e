/*
 * A serializable subtype of SiteServiceResourceGuid that marks a GUID as a task service resource.
 * Each constructor only forwards its arguments to the matching base constructor, and one shared
 * read-only empty instance is exposed.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.ClientTask.SiteServer
{
    [Serializable]
    public class TaskServiceResourceGuid : SiteServiceResourceGuid
    {

        #region Static
        /// <summary>
        /// One read-only instance wrapping Guid.Empty, created once and returned by the getter
        /// below to every caller.
        /// </summary>
        private static readonly TaskServiceResourceGuid _empty = new TaskServiceResourceGuid(Guid.Empty) { IsReadOnly = true };
        public static TaskServiceResourceGuid EmptyTaskServiceResource
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _empty; }
        }
        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Parameterless form, leaving the value to the base class default.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid(Guid guid) : base(guid) { }

        /// <summary>
        /// Used when reading GUID columns as strings from DataRows; parsing is done by the base
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid(string g) : base(g) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid(byte[] b) : base(b) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskServiceResourceGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
            : base(a, b, c, d, e, f, g, h, i, j, k)
        { }
        #endregion
    }
}
