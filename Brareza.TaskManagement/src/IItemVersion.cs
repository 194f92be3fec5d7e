/*
 * Describes a versioned item: its version guid, number, name, description, modifier and date, and
 * loading a version by its guid or by item guid and number.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement
{
	[Guid("8d0778e1-8411-4a76-a005-538c90cbdc8d")]
	public interface IItemVersion : IItem
	{
		ItemVersionGuid VersionGuid { get; }

		int Version { get; }

		string VersionModifiedBy { get; }

		DateTime VersionModifiedDate { get; }

		void LoadVersion(ItemVersionGuid versionGuid);

		void LoadVersion(NSItemGuid itemGuid, int version);

		string VersionName { get; }

		string VersionDescription { get; }
	}
}
