namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Enum that specifies the size of a window for an itemaction to run in
	/// </summary>
	public enum WindowSizeEnum
	{
		/// <summary>
		/// The size is not specified
		/// </summary>
		Unspecified,
		/// <summary>
		/// The default size (see console manager for details)
		/// </summary>
		Default,
		/// <summary>
		/// The largest possible window
		/// </summary>
		Largest,
		/// <summary>
		/// A large window
		/// </summary>
		Large,
		/// <summary>
		/// A medium window
		/// </summary>
		Medium,
		/// <summary>
		/// A small window
		/// </summary>
		Small,
		/// <summary>
		/// The smallest possible window
		/// </summary>
		Smallest
	}
}
