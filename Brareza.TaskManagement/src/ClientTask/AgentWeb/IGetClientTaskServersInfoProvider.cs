/*
 * Declares what an agent-facing web request handler needs from its host. It exposes the raw
 * request (request type, body stream, content length, named parameters and headers) and queries
 * about task servers: which are active, which suit a given resource, their free capacity and
 * ports, and whether a client has active jobs on a given server.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Brareza.DotNetLib.Collections;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Configuration.Core;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;
using Brareza.NS.ItemManagement;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.ClientTask.AgentWeb
{
	internal interface IGetClientTaskServersInfoProvider
	{
		string RequestType { get; }
		System.IO.Stream InputStream { get; }
		long ContentLength { get; }
		string Params(string parameterName);
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use next properties to obtain required NS information: Brareza.NS.Server.HostName; Brareza.NS.Configuration.Core.NSResourceGuid")]
		KeyValuePair<Guid, string> NsResource { get; }
		NameValueCollection Headers { get; }
		List<KeyValuePair<Guid, string>> GetAllActiveTaskServers();
		bool CheckClientActiveJobs(Guid resourceGuid, Guid taskServerGuid);
		/// <summary>
		/// Takes the requesting resource together with its set of IP addresses and the request
		/// headers, and returns task servers as guid and name pairs.
		/// </summary>
		List<KeyValuePair<Guid, string>> GetTaskServersForResource(Guid resourceGuid, Brareza.Common.Collections.Generic.ISet<System.Net.IPAddress> ipList, NameValueCollection headers);
		int GetAvailableCapacity(Guid id);
		WebPorts GetTaskServerPorts(Guid taskServerGuid);
	}
}
