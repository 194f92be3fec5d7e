namespace Brareza.Diagnostics.SourceGrid
{
	public delegate void IndexRangeEventHandler(object sender, IndexRangeEventArgs e);
}
