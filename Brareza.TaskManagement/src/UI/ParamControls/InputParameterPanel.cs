using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.UI.ParamControls
{
	/// <summary>
	/// The input parameters of one task node of a job. It is rendered hidden unless RenderVisible;
	/// page script shows the panel of the node the user selects.
	/// </summary>
	public class InputParameterPanel : Panel, INamingContainer
	{
		protected JobBasedParamCollectionControl m_params;

		public InputParameterPanel(bool filterInternalParameters)
		{
			m_params = new JobBasedParamCollectionControl(filterInternalParameters);
		}

		public bool RenderVisible
		{
			get { return ViewState["RenderVisible"] != null && (bool)ViewState["RenderVisible"]; }
			set { ViewState["RenderVisible"] = value; }
		}

		/// <summary>
		/// Whether the node's task has any parameter to show.
		/// </summary>
		public bool ShouldDisplay
		{
			get
			{
				EnsureChildControls();
				return m_params.ParameterCount > 0;
			}
		}

		public ParameterValueCollection ParameterValues
		{
			get
			{
				EnsureChildControls();
				return m_params.ParameterValues;
			}
		}

		public void UpdateFromJob(BaseJobRoot jobDocument, JobNodeGuid nodeGuid, ParameterValueCollection parameterValues, bool forceResetValues)
		{
			EnsureChildControls();
			IBaseTaskJobNode node = (IBaseTaskJobNode)jobDocument.FindNode(nodeGuid);
			BaseTask task = (BaseTask)VersionItem.GetVersion(node.TaskVersionGuid);
			m_params.UpdateFromJob(jobDocument, nodeGuid, task, parameterValues, forceResetValues);
		}

		protected override void CreateChildControls()
		{
			m_params.ID = "m_params";
			m_params.Enabled = Enabled;
			Controls.Add(m_params);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Style["display"] = RenderVisible ? string.Empty : "none";
		}
	}
}
