namespace Brareza.WebControls
{
	/// <summary>
	/// For controls that have all their buttons wrapped inside imports
	/// </summary>
	public interface IMaintenanceWindowConsumer
	{
		/// <summary>
		/// Dirty-page tracking control plus a read-only switch.
		/// </summary>
		PageDirtyControl PageDirtyControl { get; set; }
		bool ReadOnly { get; set; }
	}
}
