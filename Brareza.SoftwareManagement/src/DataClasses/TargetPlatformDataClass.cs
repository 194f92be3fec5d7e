/*
 * GetResourceTable creates a TargetPlatformDataTable bound to this data class, has it Load the
 * requested resource GUID, and returns the loaded table as IResourceDataTable.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	/// <summary>
	/// TargetPlatformDataClass class.
	/// GUID: {B2F5B621-AF80-40c0-9A81-BE428E31ADF3}
	/// </summary>
	[Guid("B2F5B621-AF80-40c0-9A81-BE428E31ADF3")]
	public class TargetPlatformDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable (Guid resourceGuid)
		{
			TargetPlatformDataTable dt = new TargetPlatformDataTable(this);
			dt.Load(resourceGuid);
			return dt;
		}
	}
}
