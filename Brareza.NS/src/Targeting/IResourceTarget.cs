using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;


namespace Brareza.NS.Targeting
{
	/// <summary>
	/// Implements the foundation for targeting based on the resource scoping architecture.
	/// </summary>
	[GuidAttribute("A5EBA418-FC5A-48A9-82C2-EC60D28E69A5")]
	public interface IResourceTarget : IItem
	{
		/// <summary>
		/// Get or set the collection this resource totals is based upon.
		/// </summary>
		/// <value>Guid</value>
		/// <permission>Allowed for all to call.  Only Resource Admin can modify.</permission>
		Guid ScopeCollectionGuid {get; set;}
		
        /// <summary>
        /// Returns a cheap but inaccurate count of total resources.  Does not account for adds/removes or dupes.
        /// </summary>
        /// <value>int</value>
        /// <permission>Allowed for all for get.  Set is only used for replication.</permission>
        int EstimatedResourceCount { get; }

		/// <summary>
		/// Resource Filters associated with this RT.
		/// </summary>
		/// <value>ITargetFilterList</value>
		/// <permission>Allowed for all for get.  Set is only used for replication.</permission>
		ITargetFilterList	Filters	{ get; }

		/// <summary>
		/// Calculate the resources, members of this collection.
		/// </summary>
		/// <returns>CmResourceTargetList</returns>
		/// <permission>Allowed for all to call.</permission>
		IResourceList		Evaluate();
	}
}
