using Brareza.NS.ItemManagement;

namespace Brareza.Reporting
{
	public interface IReportManagementItem : IItem
	{
	}
}
