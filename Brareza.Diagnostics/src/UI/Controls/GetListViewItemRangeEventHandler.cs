namespace Brareza.Diagnostics.UI.Controls
{
	public delegate void GetListViewItemRangeEventHandler(object sender, GetListViewItemRangeEventArgs e);
}
