using System;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Enum type that represents the progress of a product's
	/// configuration
	/// </summary>
	[Serializable]
	public enum ProductConfigurationState
	{
		/// <summary>
		/// configuration has not started
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// configuration has begun
		/// </summary>
		InProgress = 1,
		/// <summary>
		/// configuration is complete
		/// </summary>
		Complete = 2,
		/// <summary>
		/// configuration has been aborted
		/// </summary>
		Aborted = 3,
		/// <summary>
		/// configuration has failed
		/// </summary>
		Error = 4,
	}
}
