using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// A permission as the permissions cache holds it.
	/// </summary>
	internal sealed class PermissionInfoCacheEntry
	{
		internal PermissionInfoCacheEntry( Brareza.NS.Security.DataAccessLayer.SecurityPermissionRow row )
		{
			PermissionGuid = row.Guid;
			Name = row.Name;
			Description = row.Description;
			ItemClassGuid = row.ItemClassGuid;
			DisplayGroupGuid = row.DisplayGroupGuid;
			Ordinal = row.Ordinal;
			SolutionGuid = row.Solution;
		}

		public Guid PermissionGuid { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public Guid ItemClassGuid { get; private set; }
		public Guid DisplayGroupGuid { get; private set; }
		public int Ordinal { get; private set; }
		public Guid SolutionGuid { get; private set; }
	}
}
