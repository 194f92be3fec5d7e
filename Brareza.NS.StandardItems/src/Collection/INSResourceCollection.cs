using System;
using Brareza.NS.ItemManagement;

using Brareza.Resource;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Summary description for INSResourceCollection.
	/// </summary>
	[System.Runtime.InteropServices.Guid("FD15A928-E208-4672-98BF-D885A7C6C55D")]
	public interface INSResourceCollection: IItem
	{
		/// <summary>
		/// Get the resource type managed in this collection.
		/// </summary>
		Guid ResourceTypeGuid{ get; }

		/// <summary>
		/// Update the collection membership. Return true if there were changes to the collection's
		/// membership.
		/// </summary>
		bool UpdateMembership(ICollectionUpdateMessage UpdateMessage);

		/// <summary>
		/// Last updated time of the collection's membership.
		/// </summary>
		DateTime LastUpdatedMembership{ get;}

		/// <summary>
		/// Return the Guids of the members.
		/// </summary>
		ISet<Guid> GetMembers();

	}
}
