using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Brareza.TaskManagement;
using Brareza.DotNetLib.UI;
using System.Runtime.InteropServices;
using System.Resources;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.UI;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// Edit Control for ResPool File Maitenance Task
    /// </summary>
    [Guid("d391c536-a9b6-4a22-83b0-44ac55e68fba")]
    public class FileMaintenanceTaskEditControl : WebControl, ITaskEditControl
    {
        #region Member Variables
        /// <summary>
        /// Registered as a child in CreateChildControls so the framework can tell the edit view has
        /// been initialized.
        /// </summary>
        protected InitializedViewControl m_initialized = new InitializedViewControl();
        private BrarezaResourceManager m_rm = new BrarezaResourceManager( typeof(FileMaintenanceTaskType));
        protected FileResourceMaintenanceTask m_task;

        #endregion

        #region Page Events

        /// <summary>
        /// Forces child controls to exist before the page renders, even when nothing else has
        /// triggered their creation.
        /// </summary>
        private void FileMaintenanceTaskEditControl_Load( object sender, EventArgs e )
        {
            this.EnsureChildControls();
        }

        #endregion

        #region ITaskEditControl Members
        /// <summary>
        /// Sets the task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void SetTaskInstance( IBaseTask task )
        {
            // The cast throws InvalidCastException if the framework passes any task type other
            // than FileResourceMaintenanceTask.
            m_task = (FileResourceMaintenanceTask)task;
        }

        /// <summary>
        /// Saves the task values.
        /// </summary>
        /// <param name="task">The task to update.</param>
        public void SaveTaskValues( IBaseTask task )
        {
        }

        /// <summary>
        /// Resets the control.
        /// </summary>
        /// <param name="task">The task.</param>
        public void ResetControl( IBaseTask task )
        {
            // Only rebinds the task reference; there are no fields to reset.
            m_task = (FileResourceMaintenanceTask)task;
        }

        /// <summary>
        /// Description to show in the ItemPropertyPage.
        /// </summary>
        public string ControlDescription
        {
            get { return m_rm.GetString("lblSettings"); }
        }


        #endregion

        #region Control overrides

        protected override void OnInit( EventArgs e )
        {
            base.OnInit( e );

            // Hooked up in OnInit so the handler is attached before the Load event fires.
            this.Load += new EventHandler(FileMaintenanceTaskEditControl_Load); 
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // A fixed ID keeps the child's naming stable across postbacks, so its view state maps
            // back to it.
            this.m_initialized.ID = "m_initialized";
            Controls.Add( m_initialized );
        }

        #endregion
    }
}
