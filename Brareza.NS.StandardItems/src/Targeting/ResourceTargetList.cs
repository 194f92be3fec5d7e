/*
 * A delay-loaded collection of resource targets that can be built directly from a sequence of
 * target Guids.
 */
using System;
using System.Collections.Generic;

using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;
using Brareza.NS.Targeting;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.StandardItems.Targeting
{
	[Serializable]
	public class ResourceTargetList : DelayLoadCollection<IResourceTarget>, IResourceTargetList
	{
		public ResourceTargetList()
		{
		}

		/// <summary>
		/// Each Guid is added through AddRange after the base collection is constructed.
		/// </summary>
		public ResourceTargetList(IEnumerable<Guid> resourceTargets) : this()
		{
			AddRange(resourceTargets);
		}
	}
}
