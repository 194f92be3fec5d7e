using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.AgentManagement
{
	/// <summary>
	/// Contract for the core agent, which handles discovery and push installation.
	/// </summary>
	[Guid("D1E4D378-789E-4efe-B94B-0B105D8889BB")]
	public interface ICoreAgentInstallationManager : IItem
	{
		/// <summary>
		/// Return resource infos of resources on which the agent can be pushed into.
		/// </summary>
		DataTable GetPushableResources();

		/// <summary>
		/// Discover the resource, given its resource identifier.
		/// </summary>
		Guid DiscoverResource(string resourceIdentifier);

		#region reference to agent settings

		///<summary>
		/// Settings URL (contains folder, collection and computer GUID's).
		///</summary>
		Uri SettingsUrl { get; }

		///<summary>
		/// Report URL (contains all, new, site specific reports including folders and computer GUID's.
		///</summary>
		Uri ReportUrl { get; }

		///<summary>
		/// Url to the agent installation page.
		///</summary>
		Uri AgentInstallationPageUrl { get; }

		#endregion

		///<summary>
		/// Push down resources with the appropriate settings given.
		///</summary>
		void PushResources(IEnumerable<KeyValuePair<Guid, string>> resources, string settings);
	}
}
