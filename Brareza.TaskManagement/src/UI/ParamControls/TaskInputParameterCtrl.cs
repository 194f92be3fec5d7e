/*
 * A web control that shows an input form for one task version's parameters, keeping the task
 * version and parameter name filter in session under keys built from its ClientID so the form can
 * be rebuilt on later requests. Initialize sets both values and builds a new child parameter
 * control. CreateChildControls clears those session entries on a first request, or restores them
 * on a postback or callback, and then rebuilds the child. OnPreRender writes the current values
 * back to session for the next request.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI;

using Ns = Brareza.NS;

using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.NS;

using Brareza.DotNetLib.UI.WebControls;

namespace Brareza.TaskManagement.UI.ParamControls
{
	public class TaskInputParameterCtrl : WebControl, INamingContainer
	{

		#region Fields

		protected InitializedViewControl m_initialized = new InitializedViewControl();

		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;

		protected ParamCollectionPresentationControl m_paramControl;
		protected ParameterValueCollection m_parameterValues;

		protected List<String> m_paramterNameFilter = new List<string>();

		#endregion Fields

		#region Constructor
		public TaskInputParameterCtrl()
		{
			Load += new EventHandler(TaskInputParameterCtrl_Load);
		}
		#endregion

		#region Properties
		/// <summary>
		/// The request counts as a callback when any request key starts with "Cart_" and also
		/// contains "_Callback", or when the page reports a callback.
		/// </summary>
		private bool isCallback
		{
			get
			{
				bool result = false;
				if (Context != null && Context.Request != null)
				{
					foreach (string key in Context.Request.Params.AllKeys)
					{
						if (key != null && key.StartsWith("Cart_") && key.IndexOf("_Callback") > 0)
						{
							result = true;
							break;
						}
					}
				}
				if (Page.IsCallback)
					result = true;
				return result;
			}
		}

		/// <summary>
		/// Returns the added ParameterValueCollection from this control.  This should not be called
		/// before a postback event.
		/// </summary>
		/// <value>ParameterValueCollection</value>
		public ParameterValueCollection ParameterValues
		{
			get
			{
				EnsureChildControls();

				if (m_paramControl == null) {
					return null;
				}

				return m_paramControl.ParameterValues;
			}
		}

		/// <summary>
		/// Retrieves the added ParameterValueCollection from this control.
		/// This should be called in a postback event.
		/// </summary>
		public ParameterValueCollection GetParameterValues(bool validate)
		{
			EnsureChildControls();
			if (m_paramControl == null) {
				return null;
			}

			return m_paramControl.GetParameterValues(validate);
		}

		protected string TaskVersionGuidSessionVar
		{
			get { return (ClientID + "_TaskVersionGuid"); }
		}

		protected string ParamNameFilterSessionVar
		{
			get { return (ClientID + "_ParameterNameFilter"); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The filter is stored before CreateParameterControl runs because it is passed to the
		/// child's constructor. An empty guid leaves no child control, so ParameterValues then
		/// returns null.
		/// </summary>
		public void Initialize(TaskVersionGuid taskVersionGuid, ParameterValueCollection inputParams, List<string> parameterNameFilter)
		{
			EnsureChildControls();
			m_taskVersionGuid = taskVersionGuid;
			m_paramterNameFilter = parameterNameFilter;
			if (m_paramControl != null)
				Controls.Remove(m_paramControl);
			m_paramControl = null;

			if (taskVersionGuid.IsNotEmpty())
			{

				CreateParameterControl();
				m_paramControl.Update(taskVersionGuid, inputParams, true);

			}
		}

		/// <summary>
		/// On a postback the reused filter is the one restored from session.
		/// </summary>
		public void Initialize(TaskVersionGuid taskVersionGuid, ParameterValueCollection inputParams)
		{
			Initialize(taskVersionGuid, inputParams, m_paramterNameFilter);
		}

		protected override void CreateChildControls()
		{
			// Clearing session on a first request stops a task left over from an earlier visit to
			// the page from being restored.
			if (!Page.IsPostBack && !isCallback)
			{
				Page.Session[TaskVersionGuidSessionVar] = null;
				Page.Session[ParamNameFilterSessionVar] = null;
			}
			else
			{
				m_taskVersionGuid = (TaskVersionGuid)Page.Session[TaskVersionGuidSessionVar];
				m_paramterNameFilter = (List<string>)Page.Session[ParamNameFilterSessionVar];
			}

			base.CreateChildControls();

			m_initialized.ID = "m_initialized";
			Controls.Add(m_initialized);

			// Rebuilding the child on postback lets its posted values be read again.
			if (m_taskVersionGuid.IsNotEmpty())
			{
				CreateParameterControl();
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Saving here, after event handlers have run, keeps any change made by Initialize
			// during those events.
			Page.Session[TaskVersionGuidSessionVar] = m_taskVersionGuid;
			Page.Session[ParamNameFilterSessionVar] = m_paramterNameFilter;
		}

		protected void CreateParameterControl()
		{
			m_paramControl = new ParamCollectionPresentationControl(false, new Type[] { }, new Type[] { typeof(Brareza.TaskManagement.TaskAttributes.IrrelevantStandaloneAttribute) }, m_paramterNameFilter);
			// A fixed ID keeps the child's posted field names the same from one request to the
			// next.
			m_paramControl.ID = "pc";
			Controls.Add(m_paramControl);
		}

		protected void TaskInputParameterCtrl_Load(object sender, EventArgs e)
		{
			EnsureChildControls(); // ensure controls are created before Render is called
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Only the children are written, without the outer tag that WebControl would render.
			RenderChildren(writer);
		}
		#endregion
	}
}
