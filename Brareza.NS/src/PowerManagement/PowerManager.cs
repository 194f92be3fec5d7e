using System;
using System.Management;
using System.Data;
using System.Threading;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS;

namespace Brareza.NS.PowerManagement
{
	/// <summary>
	/// Each call to RunCommands creates a separate PowerManager that does one run on its own
	/// thread. The instance returned by Interface only keeps the list of runs in progress.
	/// </summary>
	public class PowerManager : PowerManagerThreadWorker, IPowerManager
	{
		#region Handling of Object Instances
		/// <summary>
		/// Holds each running worker, keyed by its Guid, from its start until it reports
		/// eThreadExiting. Lock this dictionary every time it is read or written, because worker
		/// threads remove entries.
		/// </summary>
		private readonly NullableDictionary<Guid, PowerManager> _managers = new NullableDictionary<Guid, PowerManager>();

		//***************************************************
		// Constructors:
		//***************************************************
		private PowerManager(GuidCollection targetGuidCollection, Commands eCommands) :
			base(targetGuidCollection, eCommands)
		{
		}

		private PowerManager()
		{
		}

		/// <summary>
		/// Interface used to access the service.
		/// </summary>
		public static IPowerManager Interface
		{
			get { return BrireRenActivator.GetObject<PowerManager>("PowerManager"); }
		}

		#endregion //Handling of Object Instances

		#region IPowerManager Interface

		// See PowerManager.IPowerManager and PowerManager.PowerManagerScheduler interface for descriptions of the methods of this service.

		public virtual PowerManagerThreadWorker RunCommands(Guid targetGuid, Commands eCommands)
		{
			GuidCollection targets = new GuidCollection();
			targets.Add (targetGuid);

			return RunCommands(targets, eCommands);
		}

		/// <summary>
		/// Returns right after the thread starts. The caller tracks progress through the returned
		/// worker.
		/// </summary>
		public virtual PowerManagerThreadWorker RunCommands(GuidCollection targetGuidCollection, Commands eCommands) 
		{
		 	PowerManager pm = new PowerManager(targetGuidCollection, eCommands);
			// The handler is bound to this manager, so the worker's exit clears the entry from
			// this instance's _managers.
			pm.StatusChanged += new EventHandler(OnStatusChanged);

			// IMPORTANT: Class must be added to manager list before background thread is started. Otherwise, it will be possible for the background thread
			//            to finish and get removed from the manager list before being added.
			lock (_managers)
				_managers[pm.Guid] = pm;

			pm.m_thread = new Thread(new ThreadStart(pm.RunCommands));
			// A background thread does not keep the process alive, so a run still going at
			// shutdown is cut off.
			pm.m_thread.IsBackground = true;
			pm.m_thread.Name = "PowerManager_RunCommands";
			pm.m_thread.Start();

			return pm;
		}

		public virtual GuidCollection ResolveTargets(Guid targetGuid)
		{
			GuidCollection targets = new GuidCollection();
			targets.Add (targetGuid);

			return ResolveTargets(targets);
		}

		public virtual GuidCollection ResolveTargets(GuidCollection targetGuidCollection)
		{
			GuidCollection	targetList			= null;

			// Get our list of target resource guids.
			DataTable		dt					= PowerManagerThreadWorker.GetTargetResources(targetGuidCollection, false);

			// If we have an empty collections return an empty result.
			if (dt == null || dt.Rows.Count == 0)
				targetList = new GuidCollection();

			// Convert our returned database items to a guid collection.
			else
			{
				// Initialize our new collection
				targetList = new GuidCollection(dt.Rows.Count);

				// Go through our retrieved table.
				foreach (DataRow dr in dt.Rows)
					// Add the next item to our returned list.
					targetList.Add((Guid)dr["Guid"]);

			}

			return targetList;
		}

		/// <summary>
		/// Raised on the worker's thread. Only the exiting status removes the entry; any other
		/// status leaves it in place.
		/// </summary>
		private void OnStatusChanged(Object sender, EventArgs e)
		{
			PowerManagerThreadWorker pm = (PowerManagerThreadWorker)sender;

			if (pm.PMStatus == Status.eThreadExiting)
			{
				lock (_managers)
					_managers.Remove(pm.Guid);
			}
		}

		/// <summary>
		/// Copies the marshalled (unmanaged) layout of obj, which may differ from its managed
		/// layout. Throws for objects that have no marshalable layout.
		/// </summary>
		public static byte[] ObjectToByteArray(Object obj)
		{
			IntPtr ptr = IntPtr.Zero;
			byte[] bytearray;
			try
			{
				int objsize = Marshal.SizeOf(obj);
				bytearray = new byte[objsize];

				// The unmanaged buffer is freed in the finally block even if StructureToPtr
				// throws.
				ptr = Marshal.AllocCoTaskMem(objsize);
				Marshal.StructureToPtr(obj, ptr, false);
				for (int i = 0; i < objsize; i++)
				{
					bytearray[i] = Marshal.ReadByte(ptr, i);
				}
			}
			finally
			{
				if (ptr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(ptr);
				}
			}
			return bytearray;
		}
		#endregion //IPowerManager Interface
	}
}
