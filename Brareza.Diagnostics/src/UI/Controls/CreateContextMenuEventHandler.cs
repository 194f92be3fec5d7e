namespace Brareza.Diagnostics.UI.Controls
{
	public delegate void CreateContextMenuEventHandler(object sender, CreateContextMenuEventArgs e);
}
