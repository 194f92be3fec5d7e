/*
 * Returns a SuiteDataTable created for this data class and loaded through its Load call with the
 * given resource GUID, typed as IResourceDataTable.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	/// <summary>
	/// SuiteDataClass class.
	/// GUID: {AF3D8AD8-9150-4cf2-A164-E76DDAD01365}
	/// </summary>
	[Guid("AF3D8AD8-9150-4cf2-A164-E76DDAD01365")]
	public class SuiteDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable (Guid resourceGuid)
		{
			SuiteDataTable dt = new SuiteDataTable(this);
			dt.Load(resourceGuid);
			return dt;
		}
	}
}
