/*
 * Shows a task's advanced property pages as tabs, one per edit control class the task lists. The
 * task must be set before OnInit, which builds the hierarchy data provider from its guid, and
 * before child controls are built. CreateChildControls puts a full-size panel holding a tab host
 * and the hierarchy control on the page, then LoadTaskTabs creates each edit control by class id,
 * hands it the task and places it in its own tab. ResetControl and SaveTaskValues build the
 * children if needed, then pass the task to each edit control in tab order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.UI.VirtualWindows
{
    [Guid("8fafb6f5-bd67-4e19-ae7d-b75ae16c5b95")]
    public class AdvancedPropertyDialog : WebControl, INamingContainer
    {
        protected IBaseTask m_task;
        /// <summary>
        /// Created lazily by the HierarchyControl property so OnInit and CreateChildControls share
        /// one instance.
        /// </summary>
        private HierarchyControl _disableControl;
        protected TabHostControl m_tabs = new TabHostControl();
        protected FullPanel m_fp = new FullPanel();
        protected List<ITaskEditControl> m_editControls = new List<ITaskEditControl>();

        public IBaseTask Task 
        {
            get
            {
                // Forces child creation, which runs LoadTaskTabs and throws if no task was set.
                EnsureChildControls();
                return m_task;
            }
            set
            {
                m_task = value;
            }
        }

        /// <summary>
        /// Gets the HierarchyControl.
        /// </summary>
        public HierarchyControl HierarchyControl 
        { 
            get 
            {
                return _disableControl ?? (_disableControl = new HierarchyControl());
            }
        }

        public AdvancedPropertyDialog() : base()
        {
        }

        /// <summary>
        /// Restore default on this dialaog
        /// </summary>
        public void ResetControl()
        {
            EnsureChildControls();
            foreach (ITaskEditControl edit in this.m_editControls)
            {
                edit.ResetControl(m_task);
            }
        }
        /// <summary>
        /// Save edits from this dialog
        /// </summary>
        public void SaveTaskValues()
        {
            EnsureChildControls();
            foreach (ITaskEditControl edit in this.m_editControls)
            {
                edit.SaveTaskValues(m_task);
            }
        }

        #region Page Events

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Casts m_task to IItem, so the task must be set and be an item before init.
            HierarchyControl.DataProvider = 
                new Brareza.NS.UI.DataProviders.HierarchyProvider(((IItem)m_task).Guid);
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls ();
            m_fp.ID = "m_fp";
            m_fp.Width = Unit.Percentage(100);
            m_fp.Height = Unit.Percentage(100);
            Controls.Add(m_fp);

            m_tabs.ID = "m_tabs";
            m_fp.Controls.Add(m_tabs);
            m_tabs.Width = m_tabs.Height = Unit.Percentage(100);

            Controls.Add(HierarchyControl);
            LoadTaskTabs();

        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Renders only the children, without the WebControl's own outer tag.
            base.RenderChildren (writer);
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Registered under a fixed key, so the height script is emitted once per page; it sets
            // the tab host's multi-page element to 100% height.
            Page.ClientScript.RegisterStartupScript(typeof(string), "setMultiPageSize",
                string.Format("<script language='javascript'>document.getElementById('{0}_MultiPage').style.height = '100%';</script>",
                    m_tabs.ClientID));
        }


        #endregion

		protected void LoadTaskTabs()
		{
			// see if we can get to the parameters...
			if (m_task == null)
				throw new Exception("Task must be set before this control is added to the page");
			ITaskAdvancedProperties adv = m_task as ITaskAdvancedProperties;
			if (adv == null)
				throw new Exception("This task must implement ITaskAdvancedProperties to display the advanced property pages.");

            // The counter gives IDs t0, Edit0, t1, Edit1 and so on, unique within this naming
            // container.
            int i = 0;
			foreach (Guid classid in adv.AdvancedEditControls)
			{
                // Each class id must create an object that is both an ITaskEditControl and a
                // Control, or a cast fails.
                ITaskEditControl edit = 
                    (ITaskEditControl)Brareza.NS.ClassActivator.CreateInstance(classid);
				Control ctrl = (Control)edit;
				m_editControls.Add (edit);
                TabControl tctrl = new TabControl();
                tctrl.ID = "t" + i;
                // The task is set before ControlDescription is read for the tab text.
                edit.SetTaskInstance(m_task);
                tctrl.Text = edit.ControlDescription;
                m_tabs.Tabs.Add(tctrl);
				ctrl.ID = "Edit" + i;
                tctrl.Controls.Add (ctrl);
                i++;
			}
		}
    }
}
