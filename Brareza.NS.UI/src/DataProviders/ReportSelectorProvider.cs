/*
 * Selector provider for reports that returns a new ReportSelectorGridProvider and a new
 * NSScopedTreeViewProvider on every read. Reading OpenSaveDataProvider or FilterBuilderProvider
 * throws, so callers must not ask for them.
 */
using System;

using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using System.Resources;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	public class ReportSelectorProvider : ISelectorProvider, IProvider {
		public virtual IGridProvider GridDataProvider
		{
			get { 
				return new Brareza.NS.UI.DataProviders.ReportSelectorGridProvider(); }
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get { return new Brareza.NS.UI.DataProviders.NSScopedTreeViewProvider(); }
		}

		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get 
			{ 
				throw new Exception("The method or operation is not implemented."); 
			}
		}

		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
	}
}
