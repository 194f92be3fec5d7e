namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// How a HandleSplitter behaves when its parent is resized: ViewPreserve keeps the split
	/// ratio, Normal leaves the split position as it is.
	/// </summary>
	public enum HandleSplitterMode
	{
		Normal,
		ViewPreserve
	}
}
