namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Called after an object was removed from a DelegatedArrayList at the index.
	/// </summary>
	public delegate void Remove(DelegatedArrayList source, int index, object obj);
}
