namespace Brareza.WebControls
{
	/// <summary>Used by the TabCollectionChanging and TabCollectionChanged events(s).</summary>
	public delegate void TabCollectionEventHandler(TabControl tab);


}
