namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Called before an object is inserted into a DelegatedArrayList at the index; throwing stops the insert.
	/// </summary>
	public delegate void Insert(DelegatedArrayList source, int index, object obj);
}
