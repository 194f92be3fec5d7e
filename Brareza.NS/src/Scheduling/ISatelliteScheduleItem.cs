using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ISatelliteScheduleItem.
	/// </summary>
	public interface ISatelliteScheduleItem : IItem
	{
		/// <summary>
		/// The main item that this satellite schedule item belongs to.
		/// </summary>
		IItem MainItem { get; }
	}
}
