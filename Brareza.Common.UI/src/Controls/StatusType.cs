namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// StatusType lists the type of message to be displayed
	/// </summary>
	public enum StatusType
	{
		/// <summary>
		/// Status messages are blue (informational).
		/// </summary>
		Info = 1,
		/// <summary>
		/// Warning messages are orange.
		/// </summary>
		Warning = 2,
		/// <summary>
		/// Error messages are red.
		/// </summary>
		Error = 3
	}
}
