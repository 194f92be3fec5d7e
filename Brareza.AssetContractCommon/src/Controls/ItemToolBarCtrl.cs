/*
 * Builds a toolbar with one tree right-click button inside a div and table wrapper, plus a
 * page-GUID control. When the page implements IResourcePage, AssignContextMenu stores a context
 * menu factory in a cache scoped to this page GUID and session. The cache key is the lowercase
 * string of the factory type's GUID, and the button is given that same GUID. InnerToolBar forces
 * CreateChildControls so the toolbar exists before it is handed out.
 */
using System;
using Brareza.NS.UI.Controls;
using Brareza.NS.Logging;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	///		Toolbar control holding a tree context menu button.
	/// </summary>
	[ToolboxData("<{0}:ItemToolBarCtrl runat=server></{0}:ItemToolBarCtrl>")]
	public partial class ItemToolBarCtrl : WebControl
	{
		#region Constructor, Initial, Init()

		/// <summary>
		/// CreateChildControls passes this template to ControlInjector.AppendFormat, which places
		/// the toolbar at the {0} placeholder.
		/// </summary>
		protected const string divHtml = @"
			<div id='ToobarDiv' class='frameToolbar'>
				<table border='0' cellpadding='0' cellspacing='0' width='100%' height='25'>
					<tr>
					<td width='100%' align=left>
						{0}
					</td>
					<td width=100%></td>
					</tr>
				</table>
			</div>	
		";

		#endregion

		#region Member Data
		Brareza.NS.UI.Controls.ToolBar						m_toolbar;
		#endregion

		#region Properties
		Brareza.NS.UI.Controls.TreeToolBarButton			m_treeButton;
		Brareza.NS.UI.Controls.PageGuidCtrl					m_pageGuidCtl;
		
		//=====================================
		#region InnerToolBar
		public ToolBar InnerToolBar
		{
			get
			{
				EnsureChildControls();
				return m_toolbar;
			}
		}
		#endregion
		
		#endregion

		#region Create child controls
		
		#region CreateChildControls()
		protected override void CreateChildControls()
		{
			try
			{
				base.CreateChildControls();
				m_toolbar = new ToolBar();

				m_pageGuidCtl = new PageGuidCtrl();
				this.Controls.Add(m_pageGuidCtl);

				m_treeButton = ToolBarButton.NewTreeRightClickButton(this.Page) as TreeToolBarButton;

				// ResourcePage is not required; the context menus are assigned so that
				// the tree context menu and hierarchy menus work.
				if( this.Page is IResourcePage )
				{
					// Must follow the assignment of m_pageGuidCtl and m_treeButton, since it reads
					// the page GUID and sets the button's factory GUID.
					AssignContextMenu();
				}

				// Add Tree To ToolBar
				m_treeButton.ID = "ContextMenuButton";
				m_toolbar.Add( m_treeButton );

				// Add Toolbar To Controls ( with Div around it )
				ControlInjector.AppendFormat(Controls, divHtml, m_toolbar);
			}
			catch( Exception ex)
			{
				// A bare throw keeps the original stack trace for the caller after the error is
				// logged.
				EventLog.ReportException("Error creating controls for ItemToolBarCtrl." , ex);
				throw;
			}

		}
		#endregion
		
		#region OnPreRender()
		/// <summary>
		///  not used
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}
		#endregion

		#endregion

		protected virtual void AssignContextMenu()
		{
			string sessionId = this.Page.Session.SessionID;

			// RightClick Context Menu for trees...
			Brareza.AssetContractCommon.Controls.ContextMenuFactory.TreeOverrideContextMenuFactory factory = new Brareza.AssetContractCommon.Controls.ContextMenuFactory.TreeOverrideContextMenuFactory();

			// Type.GUID takes the value of the class's Guid attribute when it has one; the
			// lowercase string form is the cache key, while the Guid value itself goes on the
			// button.
			Guid g = typeof(Brareza.AssetContractCommon.Controls.ContextMenuFactory.TreeOverrideContextMenuFactory).GUID;
			string factoryGuid = g.ToString().ToLower();
			m_treeButton.ContextMenuFactoryGuid = g;

			
			// Store Cached Information
			BaseCacheImp cache = null;
			// Whether the cache is local or global depends on the setting that picks local web
			// services; either cache is built from this page's GUID and the session ID.
			if( Common.UIUtilities.UseLocalWebServices())
			{
				cache  = new LocalCacheImp(m_pageGuidCtl.PageGuid, sessionId);
			}
			else
			{
				cache = new GlobalCacheImp(m_pageGuidCtl.PageGuid, sessionId);
			}
			cache[factoryGuid] = factory;
		}
	}
}
