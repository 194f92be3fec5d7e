/*
 * Serves as the factory for one resource's table. GetResourceTable creates an
 * SVSLayerDetailsDataTable bound to this data class, has it Load the requested resource GUID, and
 * returns the loaded table through IResourceDataTable.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	/// <summary>
	/// SVSLayerDetailsDataClass class.
	/// GUID: {98CF96F0-CE69-4477-8552-5706715FDD2D}
	/// </summary>
	[Guid("98CF96F0-CE69-4477-8552-5706715FDD2D")]
	public class SVSLayerDetailsDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable (Guid resourceGuid)
		{
			SVSLayerDetailsDataTable dt = new SVSLayerDetailsDataTable(this);
			dt.Load(resourceGuid);
			return dt;
		}
	}
}
