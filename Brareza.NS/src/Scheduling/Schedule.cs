using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// A shared schedule: an item holding a schedule that other items follow (their SharedScheduleGuid).
	/// A new one is placed in the shared schedule folder.
	/// </summary>
	[Serializable]
	[Guid("8B0E4F2D-3C71-4A95-9E26-5D1A7C3B0F48")]
	public class Schedule : ManagementItem, IItemScheduling
	{
		public static readonly Guid ScheduleGuid = typeof(Schedule).GUID;

		public bool Enabled
		{
			get { return ScheduleEnabled; }
			set { ScheduleEnabled = value; }
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			if (ParentFolderGuid == Guid.Empty)
				MoveToFolder(ScheduleManager.SharedScheduleHomeFolderGuid);
		}
	}
}
