using System;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Web;
using System.Web.Hosting;
using Brareza.NS.AgentManagement.AgentStatusCollector;

namespace Brareza.NS.AgentManagement
{
	/// <summary>
	///  Provides API to extend Agent Status Information
	/// </summary>
	[Obsolete("This API is only for Unit Tests and QA, don't use it in code.")]
	public static class AgentStatusCollectorHelper
	{
		/// <summary>
		/// Registers Agent Status Information
		/// </summary>
		/// <param name="headers"></param>
		[Obsolete("This API is only for Unit Tests and QA, don't use it in code.")]
		public static bool RegisterAgentStatusUpdate(NameValueCollection headers)
		{
			// Forwards to the internal collector; a missing agent id header returns false without
			// queueing anything.
			return Brareza.NS.AgentManagement.AgentStatusCollector.AgentStatusCollector.RegisterAgentStatusUpdate(headers);
		}
	}
}
