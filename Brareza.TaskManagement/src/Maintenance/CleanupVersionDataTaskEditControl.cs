/*
 * Web form control for a CleanupVersionDataTask with one drop-down choosing how many versions to
 * keep. CreateChildControls places a label and the list in a one-row table. ResetControl fills the
 * list once and selects the task's value, and SaveTaskValues parses the selected item's value back
 * into the task.
 */
using System;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI;
using System.Runtime.InteropServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Maintenance
{
	/// <summary>
	/// Edit control for the version data cleanup task.
	/// </summary>
	[Guid("2EAA71CA-70BB-489F-A862-7856328BB8AF")]
	public class CleanupVersionDataTaskEditControl : CleanupTaskEditControlBase, ITaskEditControl
	{
        #region Data members

        protected Label LabelVersionsToKeep = new Label();

        static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(CleanupVersionDataTaskEditControl));
        protected internal DropDownList VersionsToKeep = new DropDownList();
        #endregion

        #region Private methods

        /// <summary>
        /// Expects a non-null task, since task.VersionsToKeep is read without a check.
        /// </summary>
        void SetInitialValues(CleanupVersionDataTask task)
		{
			EnsureChildControls();

            LabelVersionsToKeep.Text = _rm.GetString("LabelVersionsToKeep");

            // Filled only while empty, so repeated resets don't duplicate entries.
            if (VersionsToKeep.Items.Count == 0)
            {
                InitList(VersionsToKeep.Items);
            }

            VersionsToKeep.SelectedIndex = FindSelectedValue(VersionsToKeep.Items, task.VersionsToKeep);
            
		}

        void InitList(ListItemCollection list)
        {
            // Values 1, 5, 10 and 20 are what SaveTask parses, and 10 matches the task's default;
            // captions are resource strings.
            list.Add(new ListItem(_rm.GetString("one"), "1"));
            list.Add(new ListItem(_rm.GetString("five"), "5"));
            list.Add(new ListItem(_rm.GetString("ten"), "10"));
            list.Add(new ListItem(_rm.GetString("twenty"), "20"));
        }

        void SaveTask(CleanupVersionDataTask task)
		{
			EnsureChildControls();
			// Parses the selected item's value rather than its caption, so choosing the "five"
			// entry saves 5.
			task.VersionsToKeep = Int32.Parse(VersionsToKeep.SelectedValue);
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
			EnsureChildControls();
		}

		/// <summary>
		/// Standard control overwrite.
		/// </summary>
		protected override void CreateChildControls()
		{
			const int iLine1 = 0;
			// One row with two cells: the label on the left and the list on the right.
			Table outer = TableHelper.Create("bottomLayout", 2, 1, Controls);

            LabelVersionsToKeep.ID = "LabelVersionsToKeep";
			outer.Rows[iLine1].Cells[0].Controls.Add(LabelVersionsToKeep);
            VersionsToKeep.ID = "VersionsToKeep";
			outer.Rows[iLine1].Cells[1].Controls.Add(VersionsToKeep);
			// Changing the list flags the page as dirty on the client.
			VersionsToKeep.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");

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
			// Any other task type makes the cast throw InvalidCastException.
			SaveTask((CleanupVersionDataTask) task);
		}

		/// <summary>
		/// Standard interface method.
		/// </summary>
		public void ResetControl(IBaseTask task)
		{
            SetInitialValues((CleanupVersionDataTask)task);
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
