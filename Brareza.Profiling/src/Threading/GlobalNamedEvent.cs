using System.Runtime.InteropServices;
using Microsoft.Win32.Security;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System;

namespace Brareza.Profiling.Threading
{

	/// <summary>
	/// GlobalNamedEvent is a lightweight, cross-terminal services/session synchronization mechanism that can also be used
	/// for standard cross process synchronization using the standard EventWaitHandle class overloads.
	/// </summary>
	public class GlobalNamedEvent: WaitHandle
	{
		/// <summary>
		/// Creates or opens a named event that everyone may access.
		/// </summary>
		/// <param name="eventName">Global Namespace name for the event.</param>
		/// <param name="manualReset">true if event should not automatically reset after a successfull Wait method call.</param>
		/// <param name="initialState">true if event should be created in an initial signaled state.</param>
		/// <remarks>
		/// A name that starts with neither Global\ nor Local\ is prepended with Global\ so that it can be accessed
		/// from within different terminal service sessions.  However, it should be noted that
		/// creation time of a Global event can be very high.
		/// 
		/// Example: "Global\MyGlobalEventName"
		/// </remarks>
		/// <exception cref="System.Exception">The exception mapped from the Win32 error if creation or opening of event fails.</exception>
		unsafe public GlobalNamedEvent(string eventName, bool manualReset, bool initialState)
		{
			eventName = PrependNamespace(eventName);

			IntPtr eventHandle;

			SecurityDescriptor securityDescriptor = new SecurityDescriptor();
			Dacl myDacl = new Dacl();
			myDacl.AddAce(new AceAccessAllowed(Sids.World, AccessType.GENERIC_ALL));
			securityDescriptor.Dacl = myDacl;

			SecurityAttributes securityAttributes = new SecurityAttributes();
			securityAttributes.SecurityDescriptor = securityDescriptor;

			eventHandle = CreateEvent(securityAttributes, manualReset, initialState, eventName);
			bool alreadyExists = Marshal.GetLastWin32Error() == 183; // ERROR_ALREADY_EXISTS

			if(eventHandle == IntPtr.Zero)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());	
			}

			this.SafeWaitHandle = new SafeWaitHandle(eventHandle, true);

			if(!alreadyExists)
			{
				if(initialState)
					this.Set();
				else
					this.Reset();
			}

			
		}

		/// <summary>
		/// Opens an existing global event without handle inheritance.
		/// </summary>
		/// <param name="eventName">Global Namespace name for the event.</param>
		/// <remarks>
		/// A name that starts with neither Global\ nor Local\ is prepended with Global\ so that it can be accessed
		/// from within different terminal service sessions.
		/// 
		/// Example: "Global\MyGlobalEventName"
		/// </remarks>
		/// <exception cref="System.Exception">The exception mapped from the Win32 error if opening of event fails.</exception>
		public GlobalNamedEvent(string eventName):this(eventName, false)
		{
		}

		~GlobalNamedEvent()
		{
		}

		/// <summary>
		/// Opens an existing global event.
		/// </summary>
		/// <param name="eventName">Global Namespace name for the event.</param>
		/// <param name="inheritHandle">true if event handle should be inherited by child processes.</param>
		/// <remarks>
		/// A name that starts with neither Global\ nor Local\ is prepended with Global\ so that it can be accessed
		/// from within different terminal service sessions.
		/// 
		/// Example: "Global\MyGlobalEventName"
		/// </remarks>
		/// <exception cref="System.Exception">The exception mapped from the Win32 error if opening of event fails.</exception>
		unsafe public GlobalNamedEvent(string eventName, bool inheritHandle)
		{
			eventName = PrependNamespace(eventName);

			IntPtr eventHandle;

			eventHandle = OpenEvent(EventAllAccess, inheritHandle, eventName);

			if(eventHandle == IntPtr.Zero)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());	
			}

			this.SafeWaitHandle = new SafeWaitHandle(eventHandle, true);

		}

		private string PrependNamespace(string eventName)
		{
			if(eventName != null && eventName.Length > 0)
			{
				if(!eventName.StartsWith(@"Global\") && !eventName.StartsWith(@"Local\"))
				{
					eventName = string.Concat(@"Global\", eventName);
				}
			}

			return eventName;
		}

		/// <summary>
		/// Attempts to set the event.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">If internal handle has been closed or invalidated.</exception>
		public void Set()
		{
			SafeWaitHandle waitHandle = this.SafeWaitHandle;

			if (waitHandle.IsInvalid || waitHandle.IsClosed)
				throw new ObjectDisposedException(string.Empty);

			SetEvent(waitHandle.DangerousGetHandle());
		}

		/// <summary>
		/// Attempts to reset the event.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">If internal handle has been closed or invalidated.</exception>
		public void Reset()
		{
			SafeWaitHandle waitHandle = this.SafeWaitHandle;

			if (waitHandle.IsInvalid || waitHandle.IsClosed)
				throw new ObjectDisposedException(string.Empty);

			ResetEvent(waitHandle.DangerousGetHandle());
		}

		

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr CreateEvent(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Microsoft.Win32.Security.SecurityAttributesMarshaler")] SecurityAttributes securityAttributes,
			bool manual,
			bool initialState,
			string name);

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern bool CloseHandle(IntPtr handle); 

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern bool SetEvent(IntPtr handle);

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern bool ResetEvent(IntPtr handle);

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr OpenEvent(
			int desiredAccess, 
			bool inheritHandle,
			string name);

		[Obsolete("Handle manipulation should be done via the Microsoft.Win32.SafeHandles.SafeWaitHandle class.")]
		public static readonly IntPtr InvalidHandle		= WaitHandle.InvalidHandle;

		static readonly int EventAllAccess = 0x1F0003;			
	}
}
