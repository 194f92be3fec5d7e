using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.NS.StandardItems.SoftwareDelivery;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Has the package servers bring the packages of a delivery up to date now rather than at their next refresh.
	/// </summary>
	internal static class PsPackageDeliveryAccelerator
	{
		public static void AcceleratePackageDeliveryOnPS(ICollection<Guid> packageGuids, GuidCollection targetGuids)
		{
			if (targetGuids == null || targetGuids.Count == 0)
				return;
			foreach (Guid packageGuid in packageGuids)
				SWDSupport.ManageDistributionPointsAsync(packageGuid);
		}
	}
}
