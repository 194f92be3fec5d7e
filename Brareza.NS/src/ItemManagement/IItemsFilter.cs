/*
 * Internal contract mapping a collection of item Guids to a filtered collection.
 */
using System;
using System.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	internal interface IItemsFilter
	{
		ICollection<Guid> Filter(ICollection<Guid> items);
	}
}
