/*
 * Adds a "Report" submenu to a presentation folder's context menu when the user holds the
 * CreateReports privilege. The submenu holds one create link per DataSourceTypeItem, ordered by
 * DisplayOrder. If no such items exist, it falls back to fixed computer, user and resource report
 * links, plus a SQL report link when a privilege demand for direct SQL editing succeeds. Entries
 * are still added when the user lacks CreateChildren permission or uses a browser without full
 * support, but they are then created disabled.
 */
using System;
using System.Collections;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using Brareza.DataSource;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Reporting
{
	[Serializable]
	[Guid("FA999B17-FB5B-4a44-8BD5-5B55C8823004")]
	public class ReportPresentationFolder : PresentationFolder
	{
		/// <summary>
		/// This GUID shows up the "Create Report" context menu. This controls the context menu for the resource reports
		/// </summary>
		public static readonly Guid ResourceReportFolderContextMenuGuid	= new Guid( "{DBEEF703-329C-447a-80E8-0F858C40411D}" );
		/// <summary>
		/// Predefined menu item guid. 
		/// Deprecated. This menu item no longer has a predefined guid.
		/// </summary>
		[Obsolete("This menu item no longer has a predefined guid.")]
		public static readonly Guid ResourceReportContextMenuItemGuid	= new Guid( "{973C37F0-D8E6-43f5-8A3F-B4E38D6D50E7}" ); 
		/// <summary>
		/// Predefined menu item guid. 
		/// Deprecated. This menu item no longer has a predefined guid.
		/// </summary>
		[Obsolete("This menu item no longer has a predefined guid.")]
		public static readonly Guid ComputerReportContextMenuItemGuid	= new Guid( "{6DAC9146-31D1-4326-8DD6-EADAC3D7090A}" ); 
		/// <summary>
		/// Predefined menu item guid. 
		/// Deprecated. This menu item no longer has a predefined guid.
		/// </summary>
		[Obsolete("This menu item no longer has a predefined guid.")]
		public static readonly Guid UserReportContextMenuItemGuid		= new Guid( "{2F120F6D-CE57-44a8-B178-21C78087684F}" );
		/// <summary>
		/// Predefined menu item guid. 
		/// Deprecated. This menu item no longer has a predefined guid.
		/// </summary>
		[Obsolete("This menu item no longer has a predefined guid.")]
		public static readonly Guid SqlReportContextMenuItemGuid		= new Guid( "{26B8C633-DEF9-4b3e-95C9-F215FA59361B}" );	
		/// <summary>
		/// Supplies the localized menu texts looked up by key, such as "Report" and
		/// "ComputerReport".
		/// </summary>
		private BrarezaResourceManager	m_rm = new BrarezaResourceManager(typeof(ReportPresentationFolder));

		public ReportPresentationFolder()
		{		
		}

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            // The base class builds the menu first, so FindMenu below can find the folder's own
            // submenu.
            base.OnGetCurrentContextMenu(args, contextMenu);

            // Only add the context menu items if the user has the privilege to create reports
            if (UserContext.GetContext().EffectivePrivileges.Contains(SecurityPrivilegeConstant.CreateReports))
            {
                // If the base menu has no presentation folder submenu, nothing is added and the
                // menu stays as the base left it.
                ContextMenu reportBasicContextMenu = contextMenu.FindMenu(PresentationFolderContextMenuGuid);
                if (reportBasicContextMenu == null)
                {
                    return;
                }

                bool createPermissions = CheckPermission(SecurityPermissionConstant.CreateChildren);
                bool canModify = CanModify();
                bool isFullSupportBrowser = ItemPresentationHelper.IsFullSupportBrowser(args);

                // Passed to every entry as its enabled flag. For example, a user with
                // CreateReports but without CreateChildren sees the same entries, all disabled.
                bool enable = createPermissions && isFullSupportBrowser;

                var reportContextMenu = new ContextMenu(ResourceReportFolderContextMenuGuid, m_rm.GetString("Report"), true);

                // Loads every DataSourceTypeItem with security data; each one becomes a candidate
                // entry.
                var reportTypes = ItemHelper.GetItemsByClass<DataSourceTypeItem>(ItemLoadFlags.LoadSecurity);
                foreach (DataSourceTypeItem reportType in reportTypes.OrderBy(dst => dst.DisplayOrder))
                {
                    // Hidden types add no entry but still count toward reportTypes.Count. So if
                    // every type is hidden, the submenu ends up empty and the fallback below does
                    // not run.
                    if (!reportType.ShowInContextMenu)
                    {
                        continue;
                    }

                    // The link passes this folder's Guid as ItemGuid and the report type's class
                    // Guid as Create, which tells the edit page which kind of report to create and
                    // in which folder.
                    string createLink = string.Format("/Brareza/Reporting/ReportEdit.aspx?ItemGuid={0}&Create={1}&Edit=1", Guid, reportType.ReportClassGuid);
                    var reportMenuItem = new ContextMenuItem(reportType.Guid, reportType.Name, createLink, ContextMenuItemTarget.ContentArea, enable);

                    reportContextMenu.Items.Add(reportMenuItem);
                }

                // Register default links if there were not ReportTypes found.
                // This should not happen, since they are preset by BrarezaNet.
                if (reportTypes.Count == 0)
                {
                    var reportClassGuidComputer = new Guid("57216933-38EC-4905-829B-55EC63AEDA9D");
                    var reportClassGuidUser = new Guid("CBECA47C-E881-4f8e-B8A3-B8067C37AB31");
                    var reportClassGuidResource = new Guid("F6AA7255-469A-4764-806D-6B95BA62EC0B");
                    var reportClassGuidSql = new Guid("71207142-7E58-41af-85F8-9080DD4B6FFE");

                    reportContextMenu.Items.Add(new ContextMenuItem(ComputerReportContextMenuItemGuid, m_rm.GetString("ComputerReport"), string.Format("/Brareza/Reporting/ReportEdit.aspx?ItemGuid={0}&Create={1}&Edit=1", Guid.ToString(), reportClassGuidComputer.ToString()), ContextMenuItemTarget.ContentArea, enable));
                    reportContextMenu.Items.Add(new ContextMenuItem(UserReportContextMenuItemGuid, m_rm.GetString("UserReport"), string.Format("/Brareza/Reporting/ReportEdit.aspx?ItemGuid={0}&Create={1}&Edit=1", Guid.ToString(), reportClassGuidUser.ToString()), ContextMenuItemTarget.ContentArea, enable));
                    reportContextMenu.Items.Add(new ContextMenuItem(ResourceReportContextMenuItemGuid, m_rm.GetString("ResourceReport"), string.Format("/Brareza/Reporting/ReportEdit.aspx?ItemGuid={0}&Create={1}&Edit=1", Guid.ToString(), reportClassGuidResource.ToString()), ContextMenuItemTarget.ContentArea, enable));
                    // Evaluated only in the fallback path. Each read of CanEditSql performs a
                    // fresh privilege demand.
                    if (CanEditSql)
                    {
                        reportContextMenu.Items.Add(new ContextMenuItem(SqlReportContextMenuItemGuid, m_rm.GetString("SQLReport"), string.Format("/Brareza/Reporting/ReportEdit.aspx?ItemGuid={0}&Create={1}&Edit=1", Guid.ToString(), reportClassGuidSql.ToString()), ContextMenuItemTarget.ContentArea, enable));
                    }
                }

                // The submenu is attached even when it holds no entries.
                reportBasicContextMenu.Items.Add(reportContextMenu);
            }
        }

        /// <summary>
        /// Returns true only when a PrivilegePermission demand for EditSqlDirectly succeeds.
        /// </summary>
        private bool CanEditSql
        {
            get
            {
                bool retVal = false;
                try
                {
                    var neededPrivileges = new PrivilegeCollection();
                    neededPrivileges.Add(SecurityActivator.CreatePrivilege(SecurityPrivilegeConstant.EditSqlDirectly));
                    var perm = new PrivilegePermission(neededPrivileges);
                    // Demand throws SecurityException when the privilege is missing, and the catch
                    // below turns that into false. Any other exception type leaves the getter.
                    perm.Demand();
                    retVal = true;
                }
                catch (SecurityException)
                {
                    retVal = false;
                }

                return retVal;
            }
        }
	}
}
