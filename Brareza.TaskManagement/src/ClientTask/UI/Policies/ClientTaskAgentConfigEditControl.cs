/*
 * Edits a ClientTaskAgentConfig policy through a web form with two groups: task settings (update
 * interval drop-down and prevent-sleep check box) and site server selection (three radio buttons).
 * OnLoadPolicy copies policy values into the controls, and OnSavePolicy copies the controls back
 * into the policy. Both call EnsureChildControls first, so the tables and items exist whatever
 * point in the page lifecycle the host calls them. The m_config field is shared state: each entry
 * point replaces it with the item it is given. Client-side handlers on every input call the
 * hosting page's dirty tracker when the user changes a value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.Common;
using Brareza.Resource;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using	Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.PolicyControls;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ClientTask.Policies;
using Brareza.TaskManagement.ClientTask.UI.Policies;

namespace Brareza.TaskManagement.ClientTask.UI.Policies
{
	[Guid("ABB49549-F3FC-4e08-801F-C93935F7A851")]
	public class ClientTaskAgentConfigEditControl : WebControl, ITaskManagementPolicyEditControlV2
	{
		/// <summary>
		/// The policy currently being edited. Each entry point overwrites it by casting the passed
		/// item, so an item of any other type throws InvalidCastException.
		/// </summary>
		protected ClientTaskAgentConfig m_config;

		#region Controls

		protected SectionHeadingGroupControl _groupTaskSettings	= new SectionHeadingGroupControl { ID = "m_groupTaskSettings" };

		readonly Table _tableTaskSettings			            = new Table { ID = "m_tableTaskSettings" };

		[Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
		protected SectionHeadingGroupControl m_groupTaskUpdate	= new SectionHeadingGroupControl();

		[Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
		protected Label m_labelUpdateInterval					= new Label { ID = "m_labelUpdateInterval" };

		[Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
		protected DropDownList m_dropUpdateInterval				= new DropDownList { ID = " m_dropUpdateInterval" };

		[Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
		protected Table m_tableTaskUpdate						= new Table();

		readonly CheckBox _checkPreventComputerFromSleeping		= new CheckBox { ID = "m_checkPreventComputerFromSleeping" };

		readonly Literal _spacing								= new Literal { ID = "m_spacing" };

		readonly SectionHeadingGroupControl _groupTaskServer	= new SectionHeadingGroupControl { ID = "m_groupTaskServer" };

		readonly Table _tableTaskServer							= new Table { ID = "m_tableTaskServer" };
		
		readonly Label _labelMultipleTaskServers				= new Label { ID = "m_labelMultipleTaskServers" };
		
		readonly RadioButton _radioTaskServerSpeed				= new RadioButton { ID = "m_radioTaskServerSpeed" };

		readonly RadioButton _radioTaskServerAvailableCapacity	= new RadioButton { ID = "m_radioTaskServerAvailableCapacity" };

		readonly RadioButton _radioTaskServerComputerCount		= new RadioButton { ID = "m_radioTaskServerComputerCount" };
		#endregion

		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskAgentConfigEditControl));

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Builds the child tree by load time even if the host has not yet called OnLoadPolicy
			// or OnSavePolicy; EnsureChildControls runs CreateChildControls only once.
			EnsureChildControls();
		}
		
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// --- Task Settings Section ---

			//	Task update interval
			TableHelper.SetupTable(m_tableTaskUpdate, 2, 1);
			m_tableTaskUpdate.CellPadding = m_tableTaskUpdate.CellSpacing = 0;
			m_labelUpdateInterval.Style["padding-left"] = "3px";
			// The table indexing shows the helper takes columns then rows: one row holds the label
			// in the first cell and the drop-down in the second.
			m_tableTaskUpdate.Rows[0].Cells[0].Controls.Add(m_labelUpdateInterval);
			m_tableTaskUpdate.Rows[0].Cells[1].Controls.Add(m_dropUpdateInterval);

			//	prevent sleep option.
			TableHelper.SetupTable(_tableTaskSettings, 2, 1);
			_tableTaskSettings.CellPadding = _tableTaskSettings.CellSpacing = 0;
			_tableTaskSettings.Rows[0].Cells[0].Controls.Add(_checkPreventComputerFromSleeping);

			//	Add to container
			_groupTaskSettings.Body.Controls.Add(m_tableTaskUpdate);
			_groupTaskSettings.Body.Controls.Add(_tableTaskSettings);
			this.Controls.Add(_groupTaskSettings);
			// The literal adds a line break between the two section groups; setting Text after Add
			// is fine because it is only read at render time.
			this.Controls.Add(_spacing); _spacing.Text = "<br>";

			// --- Site Server Section ---
			this.Controls.Add(_groupTaskServer);
			_groupTaskServer.Body.Controls.Add(_tableTaskServer);
			// One column and four rows: the heading label goes in row 0, then one radio button per
			// row.
			TableHelper.SetupTable(_tableTaskServer, 1, 4);
			_tableTaskServer.CellPadding = _tableTaskServer.CellSpacing = 0;
			_tableTaskServer.Rows[0].Cells[0].Controls.Add(_labelMultipleTaskServers);
			_tableTaskServer.Rows[1].Cells[0].Controls.Add(_radioTaskServerAvailableCapacity);
			_tableTaskServer.Rows[2].Cells[0].Controls.Add(_radioTaskServerSpeed);
			_tableTaskServer.Rows[3].Cells[0].Controls.Add(_radioTaskServerComputerCount);
			// Sharing the group name makes the three radios mutually exclusive in the browser, so
			// at most one posts back as checked.
			_radioTaskServerComputerCount.GroupName	= _radioTaskServerSpeed.GroupName = _radioTaskServerAvailableCapacity.GroupName = "TaskServerGroup";


			//	The onchange event handler will simply set the page to dirty
			m_dropUpdateInterval.Attributes["onchange"]				= "m_basePageDirtyCtrl.setDirty();";
			_checkPreventComputerFromSleeping.Attributes["onchange"]= "m_basePageDirtyCtrl.setDirty();";
			// The radio buttons use onclick rather than onchange to mark the page dirty.
			_radioTaskServerAvailableCapacity.Attributes["onclick"]	= "m_basePageDirtyCtrl.setDirty();";
			_radioTaskServerSpeed.Attributes["onclick"]				= "m_basePageDirtyCtrl.setDirty();";
			_radioTaskServerComputerCount.Attributes["onclick"]		= "m_basePageDirtyCtrl.setDirty();";

			// --- Misc ---
			
			//	Add a little bit of space at the end
			_groupTaskServer.Body.Style["padding-bottom"] = "3px";
		}

		/// <summary>
		/// Writes only the children, so no outer tag for the control itself is emitted.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			RenderChildren(writer);
		}

		/// <summary>
		/// Only records the policy and does not touch any control.
		/// </summary>
		public void Initialize(Brareza.NS.ItemManagement.IItem policy)
		{
			m_config = ((ClientTaskAgentConfig)(policy));
		}

		public void OnLoadPolicy(Brareza.NS.ItemManagement.IItem policy)
		{
			//	Stash away a reference to the setting being edited
			m_config = ((ClientTaskAgentConfig)(policy));

			//	Ensure the action controls are created

			EnsureChildControls();

			// Resources

			_groupTaskSettings.SectionHeading.Text			= _rm.GetString("taskSettings");
			_checkPreventComputerFromSleeping.Text			= _rm.GetString("preventComputerFromSleeping");
			m_labelUpdateInterval.Text						= _rm.GetString("updateInterval");

			_groupTaskServer.SectionHeading.Text			= _rm.GetString("siteServer");
			_labelMultipleTaskServers.Text					= _rm.GetString("multipleTaskServers");
			_radioTaskServerAvailableCapacity.Text			= _rm.GetString("taskServerConnectionAvailableCapacity");
			_radioTaskServerSpeed.Text						= _rm.GetString("taskServerConnectionSpeed");
			_radioTaskServerComputerCount.Text				= _rm.GetString("taskServerComputerCount");

			//	Populate the list of intervals
			if (m_dropUpdateInterval.Items.Count == 0)
			{
				// Item values are minutes. They must stay in ascending order, because the
				// selection loop below picks the first value at or above the configured interval.
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("oneMinute"), "1"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("fiveMinutes"), "5"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("tenMinutes"), "10"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("fifteenMinutes"), "15"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("thirtyMinutes"), "30"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("fortyFiveMinutes"), "45"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("hour"), "60"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("fiveHours"), "300"));
				m_dropUpdateInterval.Items.Add(new ListItem(_rm.GetString("oneDay"), "1440"));
			}


			//	Default to one day
			m_dropUpdateInterval.SelectedIndex = m_dropUpdateInterval.Items.Count - 1;

			//	Set the correct update interval
			for (int i = 0; i < m_dropUpdateInterval.Items.Count; i++)
				if (m_config.TaskUpdateIntervalMin <= int.Parse(m_dropUpdateInterval.Items[i].Value))
				{
					m_dropUpdateInterval.SelectedIndex = i;
					break;
				}

			//	Set the prevent sleep check box
			_checkPreventComputerFromSleeping.Checked = m_config.PreventComputerFromSleeping;

			// The recommended method takes precedence unless it is None; only then is
			// ServerFindMethod shown. If the chosen value matches none of the three radios, none
			// is checked.
			ClientTaskAgentServerFindMethod selectedFindMethod = m_config.RecommendedServerFindMethod != ClientTaskAgentServerFindMethod.None ? m_config.RecommendedServerFindMethod : m_config.ServerFindMethod;
			
			_radioTaskServerAvailableCapacity.Checked	= selectedFindMethod == ClientTaskAgentServerFindMethod.AvailableCapacity;
			_radioTaskServerSpeed.Checked				= selectedFindMethod == ClientTaskAgentServerFindMethod.FastestConnection;
			_radioTaskServerComputerCount.Checked		= selectedFindMethod == ClientTaskAgentServerFindMethod.FewestComputers;
		}

		/// <summary>
		/// Reads the selected item's value back as whole minutes, so the saved interval is always
		/// one of the list's values, never the original unrounded number.
		/// </summary>
		public void OnSavePolicy(Brareza.NS.ItemManagement.IItem policy)
		{
			//	Stash away a reference to the setting being edited
			m_config = ((ClientTaskAgentConfig)(policy));

			//	Ensure the action controls are created
			EnsureChildControls();

			//	Get the values from the UI controls and put them into member the variable
			m_config.TaskUpdateIntervalMin = int.Parse(m_dropUpdateInterval.SelectedValue);
			m_config.PreventComputerFromSleeping = _checkPreventComputerFromSleeping.Checked;

			// The available-capacity choice stores AvailableCapacity as the recommended method but
			// FewestComputers as ServerFindMethod. Loading reads the recommended method first, so
			// the capacity radio comes back selected.
			if (_radioTaskServerAvailableCapacity.Checked)
			{
				//	Available capacity -> the recommended task server shouldn't come with task for the endpoint.   Hence FewestComputers.
				m_config.RecommendedServerFindMethod = ClientTaskAgentServerFindMethod.AvailableCapacity;
				m_config.ServerFindMethod = ClientTaskAgentServerFindMethod.FewestComputers;
			}
			else if (_radioTaskServerSpeed.Checked)
			{
				//	Fastest connection -> fastest connection by both definitions
				m_config.RecommendedServerFindMethod = ClientTaskAgentServerFindMethod.FastestConnection;
				m_config.ServerFindMethod = ClientTaskAgentServerFindMethod.FastestConnection;
			}
			else
			{
				//	Fewest computers selected -> fewest computers by both definitions
				m_config.RecommendedServerFindMethod = ClientTaskAgentServerFindMethod.FewestComputers;
				m_config.ServerFindMethod = ClientTaskAgentServerFindMethod.FewestComputers;
			}
		}


        public virtual void OnPolicySaved(IItem policy)
        {
	        // Only rebinds the edited policy to the item the host reports as saved; the controls
	        // are not refreshed.
	        m_config = ((ClientTaskAgentConfig)(policy));
        }

        public string ControlDescription
        {
	        // The host's description text comes from the resource key "settings".
	        get { return _rm.GetString("settings"); }
        }
    }
}
