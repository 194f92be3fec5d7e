namespace Brareza.Diagnostics.UI.Controls
{
	public delegate void GetRowHighlightEventHandler(object sender, GetRowHighlightEventArgs e);
}
