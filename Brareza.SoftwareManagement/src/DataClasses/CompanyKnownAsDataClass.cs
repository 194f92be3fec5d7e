/*
 * Builds a fresh CompanyKnownAsDataTable tied to this data class and loads it for the requested
 * resource before returning it.
 */
using System;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[System.Runtime.InteropServices.GuidAttribute("CD1DDCF7-9319-473f-9E5D-0AD2794DFC82")]
	public class CompanyKnownAsDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable(Guid resourceGuid)
		{
			CompanyKnownAsDataTable table = new CompanyKnownAsDataTable(this);
			table.Load(resourceGuid);
			return table;
		}
	}
}
