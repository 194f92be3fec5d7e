/*
 * Makes a read-only snapshot of a list: the constructor copies every item once, and the indexer,
 * IndexOf and Contains read that copy.
 */
using System;

namespace Brareza.Common.UI.Controls
{

public class TabCollection: System.Collections.ReadOnlyCollectionBase
{

public TabCollection(System.Collections.IList sourceList)

{

InnerList.AddRange(sourceList);

}


public object  this[int index]
{
	get
	{
		return InnerList[index];
	}
}
	public int IndexOf(object value)
	{
		return InnerList.IndexOf(value);
	}

	public bool Contains(object value)
	{
		return InnerList.Contains(value);
	}

}
}
