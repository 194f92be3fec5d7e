using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon.Operation;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.NS.UI;
using Brareza.AssetContractCommon;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.Controls
{

	/// <summary>
	/// Task edit control that creates an edit control for each input parameter of an operation task.
	/// </summary>
	[Guid("a2d8ffc5-96fa-440b-b3de-80fe28a7d520")]
	public class TaskEditOperationControl : CompositeControl, ITaskEditControl
	{
		private BrarezaResourceManager m_resMgr=null;
		private OperationTask m_oTask = null;
		private BrarezaResourceManager resMgr
		{
			get
			{
				if(m_resMgr==null)
				{
					// ReflectedType of this getter is the control class, so strings come from the
					// resources of TaskEditOperationControl.
					m_resMgr = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
				}
				return m_resMgr;
			}
		}
		public OperationTask CurrentTask
		{
			get 
			{ 
				return m_oTask;
			}
			set 
			{ 
				m_oTask = value;
			}
		}		

		private List<ITaskParameterEditCtrlAsset> m_editCtrlList = new List<ITaskParameterEditCtrlAsset>();
		public List<ITaskParameterEditCtrlAsset> EditCtrlList
		{
			get
			{
				return m_editCtrlList;
			}
			set
			{
				m_editCtrlList = value;
			}
		}
		protected override void CreateChildControls()
		{
			
			base.CreateChildControls();
			
			this.EnableViewState = true;
			CreateControlsInternal();
			
			ChildControlsCreated = true;
		}

		/// <summary>
		/// Needs CurrentTask to be set first; SetTaskInstance or Bind must run before the child
		/// controls are built.
		/// </summary>
		protected virtual void CreateControlsInternal()			
		{
			// Display some instructional text. Nice, but not necessary.
			if (CurrentTask.InputParameters.Count > 0)
			{
				Label lbl = new Label();
				lbl.Text = resMgr.GetString("control_blurb");
				Controls.Add(lbl);
			}

			// The InputParameters collection is just a bunch of
			// TaskPropertyInfo. Let's iterate over the collection and create
			// an edit control for each item within.
			foreach (TaskPropertyInfo tpi in CurrentTask.InputParameters.Values)
			{
				// Each property should have a DisplayTypeSeededParamPresentationAttribute that
				// can be used to create edit controls. Attribute just contains the
				// ControlGuid that points to the edit control. 
				DisplayTypeSeededParamPresentationAttribute param = (DisplayTypeSeededParamPresentationAttribute)tpi.Attributes[0];
				// Only the first attribute of each parameter is used, and it must be a
				// DisplayTypeSeededParamPresentationAttribute or the cast throws.
				ITaskParameterEditCtrlAsset ctrl;

				// Create the edit control through the use of ClassActivator.
				ctrl = (ITaskParameterEditCtrlAsset)ClassActivator.CreateInstance(param.ControlGuid);

				// CtrlName is the key used to match the control to its InputValueMapping entry in
				// Bind and SaveTaskValues.
				ctrl.CtrlName = tpi.Name;
				// Let the edit control set itself up from the presentation
				// attribute and the parameter it edits.
				ctrl.InitializeParameterEdit(param, tpi);

				// Each edit control must also derive from WebControl, as well as implement
				// ITaskParameterEditCtrlAsset.
				WebControl wCtrl = (WebControl)ctrl;
				// ALWAYS SET THE ID!!
				wCtrl.ID = tpi.Name;
				// Now, add the edit control into our list of controls.
				Controls.Add((WebControl)ctrl);
				EditCtrlList.Add(ctrl);
			}
		}
		public override void DataBind()
		{
			base.DataBind ();
			// Clear our list of controls and create them again.
			this.Controls.Clear();
			EditCtrlList.Clear();
			CreateControlsInternal();
		}

		public string ControlDescription
		{
			get
			{
				// Return the current description of this edit control.
				return resMgr.GetString("control_description");
			}
		}
		#region ITaskEditControl Members
		public void ResetControl(IBaseTask task)
		{
			Bind(task);
		}

		protected void Bind(IBaseTask task)
		{
			// Store the current task
			CurrentTask = (OperationTask)task;

			// Re-read the current values into the controls

			// Will create controls if not previously created
			EnsureChildControls();

			// An empty mapping leaves the controls at their defaults; when it is not empty, every
			// control name must be a key in it or the indexer throws.
			if (CurrentTask.InputValueMapping.Count > 0)
			{     
				//bind all edit controls to a value if exists
				foreach (ITaskParameterEditCtrlAsset ctrl in EditCtrlList)
				{
					ctrl.ParameterValue = CurrentTask.InputValueMapping[ctrl.CtrlName];
				}
			}
		}

		public void SaveTaskValues(IBaseTask task)
		{
			CurrentTask = (OperationTask)task;
			// The mapping is rebuilt only from the current controls, so entries for parameters
			// with no control are dropped.
			CurrentTask.InputValueMapping.Clear();
			foreach (ITaskParameterEditCtrlAsset ctrl in EditCtrlList)
			{
				CurrentTask.InputValueMapping.Add(ctrl.CtrlName, ctrl.ParameterValue);
			}
			// Re-binding pushes the values just saved back into the controls.
			Bind(task);


		}

		public void SetTaskInstance(IBaseTask task)
		{
			CurrentTask = (OperationTask)task;
		}



		#endregion

		protected override object SaveViewState()
		{
			// We must save the firstLoad value for use later.
			ViewState["FirstLoadTaskEdit"] = firstLoad;

			// Call the base class so that any custom child
			// controls will also save state.
			return base.SaveViewState();
		}

		protected override void LoadViewState(object savedState)
		{
			// First call base class, so that any processing done
			// in the base class for custom child controls will
			// execute.
			base.LoadViewState(savedState);

			// Now load private field.
			firstLoad = (bool)ViewState["FirstLoadTaskEdit"];

		}
		private bool firstLoad=true;
	}
}
