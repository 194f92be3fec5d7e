using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.UI.ParamControls
{
	/// <summary>
	/// One task input parameter: its name and the edit control its PresentationAttribute names
	/// (an ITaskParameterEditCtrl created by class GUID).
	/// </summary>
	public class ParamPresentationControl : WebControl, INamingContainer
	{
		protected Panel m_panelTitle = new Panel();
		protected Label m_labelTitle = new Label();
		protected Panel m_panelControl = new Panel();

		protected Control ParamWebControl { get; set; }

		public ParamPresentationControl() : base(HtmlTextWriterTag.Div)
		{
		}

		/// <summary>
		/// The parameter shown; kept in view state so the control can be rebuilt on postback.
		/// </summary>
		public TaskPropertyInfo TaskPropertyInfo
		{
			get { return CachedTaskPropertyInfo; }
			set { ViewState["TaskPropertyInfo"] = value; }
		}

		protected TaskPropertyInfo CachedTaskPropertyInfo
		{
			get { return (TaskPropertyInfo)ViewState["TaskPropertyInfo"]; }
		}

		public string DisplayName
		{
			get { return CachedTaskPropertyInfo.GetLocalizedName(); }
		}

		public object ParameterValue
		{
			get { return GetParameterValue(false); }
			set { SetParameterValue(value); }
		}

		/// <summary>
		/// The edit control's value; with validate, the edit control checks it first (and throws when it is wrong).
		/// </summary>
		public virtual object GetParameterValue(bool validate)
		{
			EnsureChildControls();
			ITaskParameterEditCtrl edit = (ITaskParameterEditCtrl)ParamWebControl;
			if (validate)
			{
				edit.Validate();
			}
			return edit.ParameterValue;
		}

		public virtual void SetParameterValue(object value)
		{
			EnsureChildControls();
			((ITaskParameterEditCtrl)ParamWebControl).ParameterValue = value;
		}

		protected override void CreateChildControls()
		{
			CreateBasicView();
		}

		/// <summary>
		/// The parameter name above its edit control.
		/// </summary>
		protected virtual void CreateBasicView()
		{
			m_panelTitle.ID = "m_pt";
			Controls.Add(m_panelTitle);

			m_labelTitle.ID = "m_lt";
			m_panelTitle.Controls.Add(m_labelTitle);
			m_labelTitle.Text = DisplayName;
			m_labelTitle.CssClass = "TaskInputPropertyRowParamName";

			m_panelControl.ID = "m_pc";
			Controls.Add(m_panelControl);

			CreateInputParameterControl();
			ParamWebControl.ID = "m_pwc";
			m_panelControl.Controls.Add(ParamWebControl);
		}

		protected void CreateInputParameterControl()
		{
			TaskPropertyInfo info = CachedTaskPropertyInfo;
			PresentationAttribute presentation = (PresentationAttribute)info.FindAttribute(typeof(PresentationAttribute));
			if (presentation == null || Guid.Empty == presentation.ControlGuid)
			{
				throw new Exception("The parameter '" + info.Name + "' names no edit control");
			}
			ITaskParameterEditCtrl edit = (ITaskParameterEditCtrl)ClassActivator.CreateInstance(presentation.ControlGuid);
			edit.InitializeParameterEdit(presentation, info);
			ParamWebControl = (Control)edit;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			WebControl edit = ParamWebControl as WebControl;
			if (edit != null)
			{
				edit.Enabled = Enabled;
			}
		}
	}
}
