/*
 * Hands a selector control its grid and tree data providers. A new CollectionSelectorGridProvider
 * or NSScopedTreeViewProvider is built on every read of the matching property.
 */
using System;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.ContextManagement;
using Brareza.WebControls;
using Brareza.Resource;
using Brareza.NS.StandardItems.Collection.Scoping;

namespace Brareza.NS.UI.DataProviders
{
	public class CollectionSelectorProvider : Brareza.WebControls.ISelectorProvider
	{
		public virtual IGridProvider GridDataProvider
		{
			get
			{
				// Each read builds a new instance, so settings made on one returned grid provider
				// are not seen through the next read of this property.
				return new CollectionSelectorGridProvider();
			}
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get
			{
                return new NSScopedTreeViewProvider();
			}
		}

		public virtual Brareza.WebControls.IOpenSaveProvider OpenSaveDataProvider
		{
			// The open/save and filter-builder providers throw NotSupportedException when read, so
			// callers must not ask for them.
			get{ throw new NotSupportedException("The method or operation is not implemented."); }
		}

		public virtual Brareza.WebControls.IFilterBuilderProvider FilterBuilderProvider
		{
			get{ throw new NotSupportedException("The method or operation is not implemented."); }
		}
	}
}
