/*
 * Holds one software component Guid plus related component Guids. BuildSoftwareFilter treats a
 * computer as matching this item if it has any of them installed.
 */
using System;
using Brareza.Common;
using Brareza.Reporting.DataSource;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.ItemManagement;
using DataSource = Brareza.Reporting.DataSource.DataSource;

namespace Brareza.SoftwareManagement.Filters
{
	[System.Runtime.InteropServices.GuidAttribute("992E2959-EF45-4dd3-BD9C-DF4EAE57205B")]
	public class SoftwareFilterItem
	{
		public Guid SoftwareResourceGuid;
		public GuidCollection RelatedSoftwareResources;

		public SoftwareFilterItem(Guid softwareResourceGuid)
		{
			this.RelatedSoftwareResources = new GuidCollection();
			this.SoftwareResourceGuid = softwareResourceGuid;
		}
	}
}
