using System;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Enum that represents whether a product is being configured
	/// or unconfigured
	/// </summary>
	public enum ProductConfigurationType
	{
		/// <summary>
		/// product configuration
		/// </summary>
		Configure = 0,
		/// <summary>
		/// product unconfiguration
		/// </summary>
		Unconfigure = 1,
	}
}
