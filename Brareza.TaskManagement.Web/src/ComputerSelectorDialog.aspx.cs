/*
 * Runs a computer selection dialog around a ComputerSelectorControl set to selection mode. OnLoad
 * builds a FilteredTaskDeviceSelectorProvider and, when a TaskVersionGuid query value is given,
 * limits it to computers suited to that task. Client tasks use the computers they report as able
 * to run them; other tasks use the members of their filter collections. The provider, the
 * client-side OK and Cancel handler names, an extended open/save URL and the banner text are then
 * handed to the selector.
 */
#region Using declarations

using System;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;


using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;

using Brareza.TaskManagement.Common;
using Brareza.WebControls;
using Brareza.DotNetLib;

using Brareza.DotNetLib.UI.WebControls;

using Brareza.TaskManagement.UI.DataProviders;

using System.Web.UI.HtmlControls;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.ClientTask;
using Brareza.Common;

using Eos = Brareza.Common.Escaping;

#endregion

namespace Brareza.TaskManagement.Web
{
	[Guid("99837069-79ed-4d79-a6e6-d402d6fb69a2")]
	public class ComputerSelectorDialog : BrarezaPage
	{
        #region Controls

        protected HtmlGenericControl title;
        protected HtmlForm mf;
        protected SectionLayoutControl m_layout;
        protected DialogTitleControl m_dialogBanner;
        protected ComputerSelectorControl m_selector;
        protected PageDirtyControl m_basePageDirtyCtrl;
        protected TaskManagementPersonalizationControl m_basePersonalization;

        #endregion Controls

        #region Parameters

        private TaskVersionGuid TaskVersionGuid
        {
            get
            {
                string guid = Page.Request.QueryString[ "TaskVersionGuid" ];
                // A missing or empty value gives EmptyTask, which leaves the provider
                // unrestricted.
                if( string.IsNullOrEmpty( guid ) )
                    return TaskVersionGuid.EmptyTask;

                return new TaskVersionGuid( guid );
            }
        }
        #endregion Parameters

        #region Page event handlers
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			m_selector.OperatingMode = SelectorModes.Selection;
		}
		protected override void OnLoad( EventArgs e )
		{
			// EnsureChildControls runs before base.OnLoad, so m_selector exists and is in
			// selection mode before load processing.
			EnsureChildControls();
			base.OnLoad( e );

            var dataProvider = new FilteredTaskDeviceSelectorProvider();

            // Restrict computers to show in the selector
            if( !( TaskVersionGuid.IsEmpty() ) )
            {
                var taskVersion = ( IBaseTask )VersionItem.GetVersion( TaskVersionGuid );
                var clientTask  = taskVersion as IClientTask;

                if( clientTask != null )
                {
                    // A null list leaves AllowedDevices unset, so the selector is not restricted.
                    var comps = clientTask.GetComputersCapableOfRunningThisTask();
                    if( comps != null )
                        dataProvider.AllowedDevices = new Set<Guid>( comps );
                }
                else if (taskVersion.FilterCollectionGuids != null && taskVersion.FilterCollectionGuids.Count > 0)
                {
                    // The filter collection Guids are copied into an array for
                    // CollectionMembershipCache.GetMembers; a non-client task with no filter
                    // collections gets no restriction.
                    var guids = new Guid[taskVersion.FilterCollectionGuids.Count];
                    int i = 0;
                    foreach (var item in taskVersion.FilterCollectionGuids) guids[i++] = item;
                    dataProvider.AllowedDevices = new Set<Guid>(CollectionMembershipCache.GetMembers(guids));
                }
            }
            m_selector.DataProvider         = dataProvider;
			m_selector.ClientSideOnOkClick  = "onOkClick";
			m_selector.ClientSideOnCancelClick = "onCancelClick";
			
			// Adds a query string to the selector's current OpenSaveUrl; the type and assembly
			// full names are URL-encoded because assembly names contain spaces, commas and '='.
			string url = string.Format("{0}?DataProviderType={1}&DataProviderTypeAssembly={2}",
				m_selector.OpenSaveUrl,
				Eos.Escape(typeof(ResourceSelectorProviderBase.OpenSaveProvider).FullName, EscapeFor.UrlEncoded),
				Eos.Escape(typeof(ResourceSelectorProviderBase.OpenSaveProvider).Assembly.FullName, EscapeFor.UrlEncoded)
				);
			m_selector.OpenSaveUrl = url;

			m_dialogBanner.Text = Resources.GetString("selectComputers");
		}

		#endregion
	}
}
