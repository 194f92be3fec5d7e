using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Scheduling;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Implemented by items that push a schedule to agents instead of running on the server.
	/// </summary>
	[Guid("F3196033-C4A8-4B59-BA2C-B937C80FC7FB")]
	public interface IAgentScheduling
	{
		bool AgentScheduleEnabled
		{
			// When this is false, AgentScheduleXml is not meant to be applied.
			get;
		}

		/// <summary>
		/// Gets the agent schedule data from the implementing item.
		/// </summary>
		string AgentScheduleXml
		{
			get;
		}

		/// <summary> The schedule time context to be used with AgentScheduleXml data </summary>
		ScheduleTimeContext TimeContext
		{
			get;
		}

		///<summary>
		/// Returns a GUID collection of targets to which this item applies a schedule.
		/// The collection may contain the same element more than once if Agent Schedule applies
		/// to that item more than once. For example, an image running on two different machines.
		///</summary>
		GuidCollection AffectedResourceTargetGuids
		{
			// Duplicates are allowed and carry meaning, so do not de-duplicate this collection.
			get;
		}

		/// <summary>
		/// The schedule item type.
		/// </summary>
		ScheduledItemType ScheduledItemType
		{
			get;
		}
	}
}
