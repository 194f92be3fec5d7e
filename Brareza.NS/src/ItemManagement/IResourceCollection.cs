using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("FA4A2A34-8561-4cfa-B2C3-5EED03E4D3FD")]
	public interface IResourceCollection : IItem
	{
		/// <exclude />
		Guid ResourceTypeGuid { get; }

		/// <exclude />
		bool UpdateMembership( INSMessage UpdateMessage );

		/// <exclude />
		DateTime LastUpdatedMembership { get; }

		/// <exclude />
		Brareza.Common.GuidCollection GetMembers();
	}
}
