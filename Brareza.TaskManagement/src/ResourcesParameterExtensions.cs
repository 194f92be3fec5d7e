using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement
{
	// The resources input parameter of a task (computers, collections, targets) as guids.
	internal static class ResourcesParameterExtensions
	{
		// The resources parameter as given; empty when it is absent or holds no guids.
		public static GuidCollection GetResourcesParameter(this ParameterValueCollection parameters)
		{
			object value;
			IEnumerable<Guid> guids = parameters.TryGetValue(InputParamConstants.ResourcesParameterName, out value) ? value as IEnumerable<Guid> : null;
			return guids as GuidCollection ?? (guids == null ? new GuidCollection() : new GuidCollection(guids));
		}

		// The resources parameter with merged resources replaced by the ones they were merged into; with clientEnabledOnly the devices known to be unmanaged (no agent) are left out.
		public static GuidCollection ResolveResourcesParameter(this ParameterValueCollection parameters, bool clientEnabledOnly)
		{
			GuidCollection resolved = parameters.GetResourcesParameter().ResolveMerged();
			if (!clientEnabledOnly)
				return resolved;
			IDictionary<Guid, TaskTargetDeviceEntry> devices = TaskTargetDeviceCache.GetTargetDevices();
			GuidCollection enabled = new GuidCollection(resolved.Count);
			foreach (Guid guid in resolved)
			{
				TaskTargetDeviceEntry device;
				if (!devices.TryGetValue(guid, out device) || device.IsManaged)
					enabled.Add(guid);
			}
			return enabled;
		}

		public static Set<Guid> ResolveResourcesParameterAsSet(this ParameterValueCollection parameters, bool clientEnabledOnly)
		{
			return new Set<Guid>(parameters.ResolveResourcesParameter(clientEnabledOnly));
		}

		// The guids with merged resources replaced by the ones they were merged into.
		public static GuidCollection ResolveMerged(this GuidCollection guids)
		{
			return TaskExecutionEngine.ResolveMerged(guids, count => new GuidCollection(count));
		}
	}
}
