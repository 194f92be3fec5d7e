/*
 * A grid view control that keeps its own View and index values, while its constructor gives the
 * inherited grid logic a new GridView to bind with instead of the shared default view.
 */
using System;
using System.Web.UI;

using Brareza.NS.Presentation;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.UI.Controls.ViewControls
{
	[Obsolete("6.0 reporting will be removed at some future point.")]
	public class EmptyViewCtrl : GridViewCtrl, IViewControl
	{
		public EmptyViewCtrl() : base()
		{
			base.View = new GridView();
		}

		private IView m_DataView;
		public override IView View  
		{
			get { return m_DataView; }
			set { m_DataView = value; }
		}
		
		private int	m_index;
		public override int index 
		{
			get { return m_index; }
			set { m_index = value; }
		}
    }
}
