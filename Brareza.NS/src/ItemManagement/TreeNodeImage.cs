using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Image variant passed to GetTreeNodeImage.
	/// </summary>
	[Serializable]
	public enum TreeNodeImage
	{
		/// <summary>
		/// Default treenode image
		/// </summary>
		Default = 0,
		/// <summary>
		/// Expanded treenode image
		/// </summary>
		Expanded = 1,
		/// <summary>
		/// Shortcut image
		/// </summary>
		Shortcut = 2,
		Open = Expanded,
		Small = Default
	}
}
