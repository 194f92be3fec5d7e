using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Steps through its WizardSteps one at a time with Back / Next / Finish / Cancel buttons that
	/// post back; only the active step's controls are shown.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	[ToolboxData("<{0}:WizardControl runat=server></{0}:WizardControl>")]
	[Designer(typeof(WizardControlDesigner))]
	public class WizardControl : BrarezaCompositeControl, IPostBackEventHandler
	{
		private ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
		private List<WizardStep> _Steps = new List<WizardStep>();

		public string Title = string.Empty;
		public string Description = string.Empty;
		public string FinishButtonText = string.Empty;

		public event StepLoadEventHandler StepLoad;
		public event StepUnloadEventHandler StepUnload;
		public event FinishEventHandler Finish;
		public event CancelEventHandler Cancel;

		public List<WizardStep> Steps
		{
			get { return _Steps; }
		}

		public int ActiveStepIndex
		{
			get { return ViewState["ActiveStepIndex"] == null ? 0 : (int)ViewState["ActiveStepIndex"]; }
			set { ViewState["ActiveStepIndex"] = value; }
		}

		protected override void AddParsedSubObject(object obj)
		{
			if (obj is WizardStep)
			{
				_Steps.Add((WizardStep)obj);
			}
		}

		protected override void CreateChildControls()
		{
			foreach (WizardStep step in _Steps)
			{
				Controls.Add(step.ControlsPanel);
			}
			base.CreateChildControls();
		}

		/// <summary>
		/// Moves to another step: the active step unloads, the new one loads and is marked visited.
		/// </summary>
		public void MoveTo(int index)
		{
			if (index < 0 || index >= _Steps.Count)
			{
				return;
			}
			WizardEventArgs args = new WizardEventArgs(index, ActiveStepIndex);
			if (StepUnload != null)
			{
				StepUnload(this, args);
			}
			ActiveStepIndex = index;
			_Steps[index].HasBeenVisited = true;
			if (StepLoad != null)
			{
				StepLoad(this, args);
			}
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			WizardEventArgs args = new WizardEventArgs(ActiveStepIndex, ActiveStepIndex);
			switch (eventArgument)
			{
				case "Next":
					MoveTo(ActiveStepIndex + 1);
					break;
				case "Back":
					MoveTo(ActiveStepIndex - 1);
					break;
				case "Finish":
					if (Finish != null)
					{
						Finish(this, args);
					}
					break;
				case "Cancel":
					if (Cancel != null)
					{
						Cancel(this, args);
					}
					break;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			int active = ActiveStepIndex;
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "WizardControl");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderBeginTag(HtmlTextWriterTag.H2);
			writer.WriteEncodedText(Title);
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.P);
			writer.WriteEncodedText(Description);
			writer.RenderEndTag();
			for (int i = 0; i < _Steps.Count; i++)
			{
				if (i == active)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.H3);
					writer.WriteEncodedText(_Steps[i].Title ?? string.Empty);
					writer.RenderEndTag();
					_Steps[i].ControlsPanel.RenderControl(writer);
				}
			}
			WizardStep step = active < _Steps.Count ? _Steps[active] : null;
			RenderButton(writer, "Back", rm.GetString("Back"), active > 0);
			if (step == null || step.ShowNextButton)
			{
				RenderButton(writer, "Next", rm.GetString("Next"), step != null && !step.DisableNextButton && active < _Steps.Count - 1);
			}
			if (step == null || step.ShowFinishButton)
			{
				RenderButton(writer, "Finish", string.IsNullOrEmpty(FinishButtonText) ? rm.GetString("Finish") : FinishButtonText, step != null && !step.DisableFinishButton);
			}
			RenderButton(writer, "Cancel", rm.GetString("Cancel"), true);
			writer.RenderEndTag();
		}

		private void RenderButton(HtmlTextWriter writer, string command, string text, bool enabled)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, text ?? command);
			if (!enabled)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			}
			if (Page != null)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, command));
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}
	}
}
