/*
 * Extends the exec server task advanced editor with remote client options: an exclusive-run
 * checkbox, a prevent-sleep checkbox and a platform drop-down in its own section.
 * OnCreateChildControls builds the controls, and the load handler fills their captions from
 * resources. OnResetControl copies the task's RemoteAdvancedProperties into the controls, and
 * OnSaveTaskValues writes them back. Each checkbox exists only when its Show property is true, so
 * every later step checks the field for null. The drop-down holds two fixed entries, default and
 * production, then one entry per registered platform provider; reset and save convert between list
 * index and stored platform settings.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;

using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.ClientTask.Platforms;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.ServerTasks.UI.TaskControls;
using Brareza.TaskManagement.UI.Controls;
using Brareza.WebControls;

namespace Brareza.TaskManagement.ClientTask.UI.TaskControls
{
    [System.Runtime.InteropServices.Guid("f1daf3e1-1226-464d-8639-472bb79d609f")]
	public class RemoteExecClientTaskAdvancedEditControl : ExecServerTaskAdvancedEditControl
	{
		/// <summary>
		/// Stays null when ShowExclusivity is false; reset and save then skip it and leave
		/// TaskCompatibility as it is.
		/// </summary>
		protected CheckBox m_checkExclusive;

		protected CheckBox m_checkPreventComputerFromSleeping;

		protected SectionHeadingGroupControl m_sectionRunOptions = new SectionHeadingGroupControl
		{
			ID = "m_sectionRunOptions"
		};

		protected SectionHeadingGroupControl m_sectionPlatform = new SectionHeadingGroupControl
		{
			ID = "m_sectionPlatform"
		};

		protected DropDownList m_dropPlatforms = new DropDownList
		{
			ID = "m_dropPlatforms"
		};

		private static readonly BrarezaResourceManager _rm;

        /// <summary>
        /// Subclasses override this and the next property to hide a checkbox; both are read only
        /// when the child controls are created.
        /// </summary>
        protected virtual bool ShowExclusivity
		{
			get
			{
                return true;
			}
		}

		protected virtual bool ShowPreventingComputerFromSleeping
		{
			get
			{
			    return true;
			}
		}

		static RemoteExecClientTaskAdvancedEditControl()
		{
            _rm = BrarezaResourceManager.GetResourceManager(typeof(RemoteExecClientTaskAdvancedEditControl));
		}

        internal override void OnCreateChildControls(Table t)
        {
            base.OnCreateChildControls(t);
            if (ShowExclusivity)
            {
                m_checkExclusive = new CheckBox
                {
                    ID = "m_checkExclusive"
                };
                TableHelper.AddRow(t, m_checkExclusive);
            }
            if (ShowPreventingComputerFromSleeping)
            {
                m_checkPreventComputerFromSleeping = new CheckBox
                {
                    ID = "m_checkPreventComputerFromSleeping"
                };
                TableHelper.AddRow(t, m_checkPreventComputerFromSleeping);
            }
            Controls.Add(m_sectionPlatform);
            m_sectionPlatform.Body.Controls.Add(m_dropPlatforms);
            // Indexes 0 and 1 are fixed; OnResetControl and OnSaveTaskValues rely on these
            // positions, so an entry inserted before them would shift the mapping.
            m_dropPlatforms.Items.Add(new ListItem(_rm.GetString("defaultPlatform"), "default"));
            m_dropPlatforms.Items.Add(new ListItem(_rm.GetString("productionPlatform"), "production"));
            if (BasePlatformProviderInfo.ProviderList.Count != 0)
            {
                foreach (BasePlatformProviderInfo value in BasePlatformProviderInfo.ProviderList.Values)
                {
                    // Each provider's value is its item Guid as text, which OnSaveTaskValues
                    // parses back and uses as the key into ProviderList.
                    m_dropPlatforms.Items.Add(new ListItem(value.DisplayName, ((NS.ItemManagement.Item)value).Guid.ToString()));
                }
            }
            else
            {
                // With no providers the section is hidden, but the two fixed items are still
                // present and still read on save.
                m_sectionPlatform.Visible = false;
            }
        }

        internal override void OnExecTaskAdvancedEditControlLoad(object sender, EventArgs e)
        {
            base.OnExecTaskAdvancedEditControlLoad(sender, e);
            if (m_checkExclusive != null)
            {
                m_checkExclusive.Text = _rm.GetString("exclusivecheck");
            }
            if (m_checkPreventComputerFromSleeping != null)
            {
                m_checkPreventComputerFromSleeping.Text = _rm.GetString("preventComputerFromSleeping");
            }
            m_sectionPlatform.SectionHeading.Text = _rm.GetString("platform");
        }

        internal override void OnResetControl()
		{
			base.OnResetControl();
			IRemoteClientTask remoteClientTask = (IRemoteClientTask)m_task;
			// All is logged and otherwise handled like any value other than AnyTask: the box below
			// shows checked, and a later save stores Exclusive.
			if (ClientTaskCompatibility.All == remoteClientTask.RemoteAdvancedProperties.TaskCompatibility)
			{
				EventLog.ReportError("Invalid TaskCompatibility Value=" + remoteClientTask.RemoteAdvancedProperties.TaskCompatibility);
			}
			if (m_checkExclusive != null)
			{
				m_checkExclusive.Checked = ClientTaskCompatibility.AnyTask != remoteClientTask.RemoteAdvancedProperties.TaskCompatibility;
			}
			if (m_checkPreventComputerFromSleeping != null)
			{
				m_checkPreventComputerFromSleeping.Checked = remoteClientTask.RemoteAdvancedProperties.PreventComputerFromSleeping;
			}
			// Default selection; production is picked when no provider Guid is stored but the
			// required platform has type Unknown, otherwise the entry matching a stored provider
			// Guid.
			m_dropPlatforms.SelectedIndex = 0;
			if (Guid.Empty == remoteClientTask.RemoteAdvancedProperties.ConfiguredPlatformProviderGuid && remoteClientTask.RemoteAdvancedProperties.ConfiguredRequiredPlatform != null && remoteClientTask.RemoteAdvancedProperties.ConfiguredRequiredPlatform.PlatformType == PlatformType.Unknown)
			{
				m_dropPlatforms.SelectedIndex = 1;
			}
			else if (Guid.Empty != remoteClientTask.RemoteAdvancedProperties.ConfiguredPlatformProviderGuid)
			{
				m_dropPlatforms.SelectedValue = remoteClientTask.RemoteAdvancedProperties.ConfiguredPlatformProviderGuid.ToString();
			}
		}

		internal override void OnSaveTaskValues()
		{
			base.OnSaveTaskValues();
			RemoteExecClientTaskAdvancedProperties remoteAdvancedProperties = ((IRemoteClientTask)m_task).RemoteAdvancedProperties;
			if (m_checkExclusive != null)
			{
				remoteAdvancedProperties.TaskCompatibility = ((!m_checkExclusive.Checked) ? ClientTaskCompatibility.AnyTask : ClientTaskCompatibility.Exclusive);
			}
			if (m_checkPreventComputerFromSleeping != null)
			{
				remoteAdvancedProperties.PreventComputerFromSleeping = m_checkPreventComputerFromSleeping.Checked;
			}
			// Reverses the reset mapping: index 0 clears both settings, index 1 stores an Unknown
			// platform with no provider, and higher indexes store the provider Guid and its
			// platform type.
			switch (m_dropPlatforms.SelectedIndex)
			{
			case 0:
				remoteAdvancedProperties.ConfiguredPlatformProviderGuid = Guid.Empty;
				remoteAdvancedProperties.ConfiguredRequiredPlatform = null;
				break;
			case 1:
				remoteAdvancedProperties.ConfiguredPlatformProviderGuid = Guid.Empty;
				remoteAdvancedProperties.ConfiguredRequiredPlatform = new PlatformInformation(PlatformType.Unknown, new StringCollection());
				break;
			default:
				remoteAdvancedProperties.ConfiguredPlatformProviderGuid = new Guid(m_dropPlatforms.SelectedValue);
				// The platform type comes from the provider registered under the selected Guid;
				// the string collection is left empty.
				remoteAdvancedProperties.ConfiguredRequiredPlatform = new PlatformInformation(BasePlatformProviderInfo.ProviderList[remoteAdvancedProperties.ConfiguredPlatformProviderGuid].PlatformType, new StringCollection());
				break;
			}
		}
	}
}
