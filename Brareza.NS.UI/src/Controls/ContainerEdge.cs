using System;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// ContainerEdge - What edge of the screen is the Drill down being displayed
	/// </summary>
	[Obsolete("This class will be removed or made internal to the platform.")]
	public enum ContainerEdge 
	{
		/// <summary>
		/// Left is zero and so the default for an unset value.
		/// </summary>
		Left = 0,
		Right = 1
	};  
}
