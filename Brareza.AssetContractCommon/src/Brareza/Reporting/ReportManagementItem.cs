using System;
using Brareza.NS.ItemManagement;

namespace Brareza.Reporting
{
	[Serializable]
	public class ReportManagementItem : PresentationManagementItem, IReportManagementItem
	{
	}
}
