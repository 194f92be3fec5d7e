namespace Brareza.Diagnostics.UI.Controls
{
	public delegate void GatherChartInfoEventHandler(object sender, GatherChartInfoEventArgs e);
}
