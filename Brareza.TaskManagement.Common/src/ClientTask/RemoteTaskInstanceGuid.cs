using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// The Guid to a remote task instance executing on a client.
	/// </summary>
    [Serializable]
	public class RemoteTaskInstanceGuid : BrarezaGuid
	{
	    /// <summary>
	    /// This shared instance stands for the empty id. It is read-only because Create hands out
	    /// the same reference to every caller.
	    /// </summary>
	    internal static readonly RemoteTaskInstanceGuid RemoteTaskInstance = new RemoteTaskInstanceGuid(Guid.Empty) {IsReadOnly = true};

		/// <summary>
		/// The default constructor.
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid()
        {   
        }

        /// <summary>
		/// Constructs a RemoteTaskInstance
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid(Guid guid)
			: base(guid)
		{
		}

		/// <summary>
		/// Constructs a RemoteTaskInstance using a GUID string
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid(string g)
			: base(g)
		{
		}
		/// <summary>
		/// Constructs a RemoteTaskInstance with a byte array of 16 bytes.
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid(byte[] b)
			: base(b)
		{
		}

		/// <summary>
		/// Constructor using a 32, 16, 16, 8[] params format.
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid(int a, short b, short c, byte[] d)
			: base(a, b, c, d)
		{
		}
		/// <summary>
		/// Constructor using a 32, 16, 16, 8, 8, 8, 8, 8, 8, 8, 8 params format.
		/// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public RemoteTaskInstanceGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
			: base(a, b, c, d, e, f, g, h, i, j, k)
		{
		}

        /// <summary>
        /// Create a new RemoteTaskInstanceGuid, or a reference to an instance of an empty guid
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static RemoteTaskInstanceGuid Create<T>(T guid) where T : BrarezaGuid
	    {
	        // Null or empty input returns the shared empty instance, so callers get the same
	        // reference each time. Any other input gets a new instance holding the same guid
	        // value.
	        return !guid.IsNullOrEmpty() ? new RemoteTaskInstanceGuid(guid.Guid) : RemoteTaskInstance;
	    }
    }
}
