/*
 * Builds bread crumbs for a parent item, then appends one non-expandable crumb for a child item.
 * The base provider is built from the parent guid. When the child item loads, its name and item
 * page link also overwrite DisplayName and PageUrl.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	public class NSBreadCrumbProviderFromParentItem : NSBreadCrumbProviderImpl
	{
	
		private Guid m_childGuid = Guid.Empty;
		private string m_url = string.Empty;
		private string m_displayName = string.Empty;

		public NSBreadCrumbProviderFromParentItem( Guid itemGuid , Guid parentGuid ) : base ( parentGuid )
		{
		 	m_childGuid = itemGuid;
		}
		

		public string PageUrl
		{
			set
			{
				m_url = value;
			}
			get
			{
				return m_url;
			}

		}

		public string DisplayName
		{
			set
			{
				m_displayName = value;
			}
			get
			{
				return m_displayName;
			}
		}


		public override IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount)
		{
			IList<IBreadCrumbNode> breadCrumbs = base.GetBreadCrumbs( maxEntryCount );

			//Check to make sure we got something back before trying to add to it
			if(breadCrumbs != null)
			{
				// If the child item cannot be loaded, the crumb uses whatever DisplayName and
				// PageUrl were set before; both are empty by default.
				IItemPresentation item = Item.GetItem<IItemPresentation>(m_childGuid);
				if ( item != null )
				{
					DisplayName = item.Name;
					PageUrl = "/Brareza/Console/ItemPage.aspx?ItemGuid=" + item.Guid.ToString();
				}
				BreadCrumbNode node = new BreadCrumbNode();
				node.Text = DisplayName;
				node.TargetUrl = PageUrl;
				node.HasChildren = false;
				node.Value = m_childGuid.ToString();

				// maxEntryCount is passed only to the base call, and this crumb is appended
				// regardless of it.
				breadCrumbs.Add(node);
			}
			else
			{
				EventLog.ReportWarning(string.Format("could not Get BreadCrumbs node for parent item {0} " , itemGuid));
			}

			return breadCrumbs;
		}
	}
}
