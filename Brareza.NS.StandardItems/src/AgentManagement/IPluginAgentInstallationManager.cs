using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.AgentManagement
{
	/// <summary>
	/// Contract for plugin agents, which depend on a core agent.
	/// </summary>
	[Guid("C9CDA904-575E-4195-BCF6-6FA65EDCE1ED")]
	public interface IPluginAgentInstallationManager : IItem
	{
		///<summary>
		/// Returns the item that needs to be installed pushed to make this plugin's functionality to be functional.
		///</summary>
		Guid RequiredCoreAgent { get; }

		///<summary>
		/// Ensures that the Agent that this manager represents is fully installed on the given list of resources.
		/// SIDEEFFECT: This call will install any missing required components that are needed to perform this install.
		///</summary>
		void EnsureAgentInstallation(IEnumerable<Guid> resources);
	}
}
