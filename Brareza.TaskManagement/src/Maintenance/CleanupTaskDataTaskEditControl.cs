/*
 * Web form control that edits the settings of a CleanupTaskDataTask: two instance-count limits, a
 * day threshold with an on/off checkbox, and an on-demand cleanup flag. CreateChildControls builds
 * a four-row table of labels, drop-down lists and checkboxes. ResetControl fills the lists once
 * and selects the task's current values, and SaveTaskValues writes the selections back. The day
 * threshold is stored as one signed number whose sign carries the checkbox state, so
 * SetInitialValues and SaveTask must decode and encode it the same way.
 */
using System;
using System.Globalization;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI;
using System.Runtime.InteropServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Maintenance
{
	/// <summary>
	/// Edit control for the task data cleanup task.
	/// </summary>
	[Guid("d2bb98c4-a484-47bc-b159-ca2dd311e18b")]
	public class CleanupTaskDataTaskEditControl : CleanupTaskEditControlBase, System.Web.UI.INamingContainer, ITaskEditControl
	{
        #region Data members

        /// <summary>
        /// Field initializers create every child control when the edit control is constructed;
        /// CreateChildControls only assigns IDs to these same instances and places them in the
        /// table.
        /// </summary>
        protected Label LabelMaxWorkingInstances = new Label();
        protected Label LabelMaxSummaryInstances = new Label();
        protected CheckBox CheckMinWorkingTaskInstanceDays = new CheckBox();

        /// <summary>
        /// Static, so one resource manager serves every instance for label texts and list captions.
        /// </summary>
        static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(CleanupTaskDataTaskEditControl));
        protected internal DropDownList MaxWorkingInstances = new DropDownList { Width = Unit.Point(80) };
        protected internal DropDownList MaxSummaryInstances = new DropDownList { Width = Unit.Point(80) };
        protected internal DropDownList MinWorkingTaskInstanceDays = new DropDownList { Width = Unit.Point(80) };
        protected internal CheckBox CheckOnDemandTaskCleanup = new CheckBox();

        #endregion

        #region Private methods

        /// <summary>
        /// Calls EnsureChildControls first so the controls are in place before their texts and
        /// selections are set. A null task still gets labels and lists filled, but only the
        /// on-demand checkbox gets a value.
        /// </summary>
        void SetInitialValues(CleanupTaskDataTask task)
		{
			EnsureChildControls();

            LabelMaxWorkingInstances.Text = _rm.GetString("maxWorkingInstanceCount");
            LabelMaxSummaryInstances.Text = _rm.GetString("InstancesSummaryThreshold");
            CheckOnDemandTaskCleanup.Text = _rm.GetString("COnDemandTaskCleanup");
            CheckMinWorkingTaskInstanceDays.Text = _rm.GetString("CheckMinWorkingTaskInstanceDays");

            // Lists are filled only while empty, so repeated ResetControl calls on the same
            // control don't append a second copy of each item.
            if (MaxWorkingInstances.Items.Count == 0)
            {
                InitList(MaxWorkingInstances.Items);
            }
            if (MaxSummaryInstances.Items.Count == 0)
            {
                InitList(MaxSummaryInstances.Items);
            }
            if (MinWorkingTaskInstanceDays.Items.Count == 0)
            {
                InitDaysList(MinWorkingTaskInstanceDays.Items);
            }

            if (task != null)
			{
				MaxWorkingInstances.SelectedIndex = FindSelectedValue(MaxWorkingInstances.Items, task.MaxWorkingTaskInstances);
                MaxSummaryInstances.SelectedIndex = FindSelectedValue(MaxSummaryInstances.Items, task.InstancesSummaryThreshold);
                // The stored day count is signed: its magnitude picks the list entry and its sign
                // sets the checkbox. For example, -30 selects the "30" entry with the box cleared,
                // 90 selects "90" with it checked, and zero leaves the box cleared.
                MinWorkingTaskInstanceDays.SelectedIndex = FindSelectedValue(MinWorkingTaskInstanceDays.Items, System.Math.Abs(task.MinWorkingTaskInstanceDays));
                CheckMinWorkingTaskInstanceDays.Checked = task.MinWorkingTaskInstanceDays > 0;
                CheckOnDemandTaskCleanup.Checked = task.MOnDemandTaskCleanup;
            }
            else
            {
                //I want this option enabled by default
                CheckOnDemandTaskCleanup.Checked = true;
            }
		}

        void InitList(ListItemCollection list)
        {
            // Item values are plain digits that SaveTask parses; only the visible text is
            // culture-formatted. For example, 50000 with N0 shows as 50,000 under an English UI
            // culture, and the million steps use resource captions instead.
            list.Add(new ListItem(50000.ToString("N0", CultureInfo.CurrentUICulture), "50000"));
            list.Add(new ListItem(100000.ToString("N0", CultureInfo.CurrentUICulture), "100000"));
            list.Add(new ListItem(200000.ToString("N0", CultureInfo.CurrentUICulture), "200000"));
            list.Add(new ListItem(500000.ToString("N0", CultureInfo.CurrentUICulture), "500000"));
            list.Add(new ListItem(_rm.GetString("oneMillion"), "1000000"));
            list.Add(new ListItem(_rm.GetString("twoMillions"), "2000000"));
            list.Add(new ListItem(_rm.GetString("fiveMillions"), "5000000"));
            list.Add(new ListItem(_rm.GetString("tenMillions"), "10000000"));
        
        }

        void InitDaysList(ListItemCollection list)
        {
            // Values are day counts from 3 to 1825 that SaveTask parses and signs; captions come
            // from the resource manager.
            list.Add(new ListItem(_rm.GetString("threeDays"),"3"));
            list.Add(new ListItem(_rm.GetString("oneWeek"), "7"));
            list.Add(new ListItem(_rm.GetString("twoWeeks"), "14"));
            list.Add(new ListItem(_rm.GetString("oneMonth"), "30"));
            list.Add(new ListItem(_rm.GetString("threeMonths"), "90"));
            list.Add(new ListItem(_rm.GetString("sixMonths"), "180"));
            list.Add(new ListItem(_rm.GetString("oneYear"), "365"));
            list.Add(new ListItem(_rm.GetString("twoYears"), "730"));
            list.Add(new ListItem(_rm.GetString("fiveYears"),"1825"));
        }

        void SaveTask(CleanupTaskDataTask task)
		{
			EnsureChildControls();
			// Reads the selected item values, not their captions, so the display culture doesn't
			// affect what is stored.
			task.MaxWorkingTaskInstances = int.Parse(MaxWorkingInstances.SelectedValue);
            task.InstancesSummaryThreshold = int.Parse(MaxSummaryInstances.SelectedValue);
            // Encodes the checkbox into the sign: the 14-day entry with the box cleared is saved
            // as -14, and with it checked as 14. SetInitialValues reverses this with Math.Abs and
            // a sign test.
            task.MinWorkingTaskInstanceDays = int.Parse(MinWorkingTaskInstanceDays.SelectedValue) * ( CheckMinWorkingTaskInstanceDays.Checked? 1 : -1 ) ;
            task.MOnDemandTaskCleanup = CheckOnDemandTaskCleanup.Checked;
		}
        
        #endregion

        #region ITaskEditControl Members

        /// <summary>
		/// Overwrite load handler to ensure child controls created.
		/// </summary>
		/// <param name="e">Standard <see cref="EventArgs"/>.<br/></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Makes sure the child table exists by the load stage of every request, whether or not
			// ResetControl has run.
			EnsureChildControls();
		}

		/// <summary>
		/// Standard control overwrite.
		/// </summary>
		protected override void CreateChildControls()
		{
			const int iLine1 = 0;
			const int iLine2 = 1;
			const int iLine3 = 2;
			const int iLine4 = 3;
			// The code below addresses four rows of two cells each, so the table must provide at
			// least that; the fourth row uses only its first cell.
			Table outer = TableHelper.Create("bottomLayout", 2, 4, Controls);

			// Fixed IDs, scoped by INamingContainer, keep each child's client name the same across
			// requests, so posted values reach the same controls.
			LabelMaxWorkingInstances.ID = "LabelMaxWorkingInstances";
			outer.Rows[iLine1].Cells[0].Controls.Add(LabelMaxWorkingInstances);
			MaxWorkingInstances.ID = "MaxWorkingInstances";
			outer.Rows[iLine1].Cells[1].Controls.Add(MaxWorkingInstances);

            LabelMaxSummaryInstances.ID = "LabelMaxSummaryInstances";
            outer.Rows[iLine2].Cells[0].Controls.Add(LabelMaxSummaryInstances);
            MaxSummaryInstances.ID = "MaxSummaryInstances";
            outer.Rows[iLine2].Cells[1].Controls.Add(MaxSummaryInstances);

            CheckMinWorkingTaskInstanceDays.ID = "CheckMinWorkingTaskInstanceDays";
            outer.Rows[iLine3].Cells[0].Controls.Add(CheckMinWorkingTaskInstanceDays);
            MinWorkingTaskInstanceDays.ID = "MinWorkingTaskInstanceDays";
            outer.Rows[iLine3].Cells[1].Controls.Add(MinWorkingTaskInstanceDays);

            CheckOnDemandTaskCleanup.ID = "CheckOnDemandTaskCleanup";
            outer.Rows[iLine4].Cells[0].Controls.Add(CheckOnDemandTaskCleanup);
            

			// Each input calls the page's client-side dirty tracker: drop-downs on change,
			// checkboxes on click.
			MaxWorkingInstances.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");
            MaxSummaryInstances.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");
            MinWorkingTaskInstanceDays.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");
            CheckMinWorkingTaskInstanceDays.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
            CheckOnDemandTaskCleanup.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
        }

		/// <summary>
		/// Standard interface method.
		/// </summary>
		public void SetTaskInstance(IBaseTask task)
		{
		}

		/// <summary>
		/// Standard interface method.
		/// </summary>
		public void SaveTaskValues(IBaseTask task)
		{
			// The cast throws InvalidCastException for any other task type.
			SaveTask((CleanupTaskDataTask) task);
		}

		/// <summary>
		/// Standard interface method.
		/// </summary>
		public void ResetControl(IBaseTask task)
		{
            // A null task passes the cast and takes the default branch in SetInitialValues.
            SetInitialValues((CleanupTaskDataTask) task);
		}

		/// <summary>
		/// Standard interface method.
		/// </summary>
		public string ControlDescription
		{
			get 
			{
				return Resources.GetString("cleanupTaskOptions");
			}
		}

		#endregion
	}
}
