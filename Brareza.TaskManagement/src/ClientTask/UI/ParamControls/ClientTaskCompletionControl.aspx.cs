/*
 * Edits a client task's completion requirements: how long to wait before proceeding, how many
 * computers or what percentage must have completed, and when to fail. CreateChildControls builds a
 * four-row table of labels, text boxes and drop-downs. OnLoad fills label text and layout on first
 * load only. The Requirements property moves values between those controls and a new
 * ClientTaskCompletionRequirements object, and ParameterValue exposes it to the task parameter
 * framework. Validate throws UIValidationException for out-of-range or inconsistent input. A value
 * set through ParameterValue before load keeps OnLoad from overwriting it with defaults.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.TaskManagement.UI;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.TaskManagement.Common.ClientTask;

namespace Brareza.TaskManagement.ClientTask.UI.ParamControls
{
	[GuidAttribute("0bd8b96e-35ef-49c0-b067-e42df8447c9c")]
	public class ClientTaskCompletionControl : WebControl, INamingContainer, ITaskParameterEditCtrl
	{
		#region Description_And_Requirements
		/// <summary>
		/// Upper bound for either time field when hours is chosen; the minute checks in Validate
		/// use 10080, which is this same span (168 × 60).
		/// </summary>
		protected const int MaxAmountOfHoursToWait = 168;
		/// <summary>
		/// Upper bound for the completion count when the drop-down is on computers rather than
		/// percent.
		/// </summary>
		protected const int MaxAmountOfComputers = 10000;
		#endregion

		#region Implementation
		public ClientTaskCompletionRequirements Requirements
		{
			get 
			{
				// Child controls must exist before their text and selections can be read.
				this.EnsureChildControls();
				ClientTaskCompletionRequirements requirements = new ClientTaskCompletionRequirements();

				// int.TryParse sets temp to 0 on failure, so empty or non-numeric text becomes 0
				// here rather than throwing; Validate rejects 0 later.
				int temp = 0;
				int.TryParse(m_textMinTime.Text, out temp);
				requirements.MinimumTime = temp;
				if(!string.IsNullOrEmpty(m_dropTimeType.SelectedValue))
				{
					// Parsing ignores case; with no selection the type keeps whatever default the
					// new requirements object has.
					requirements.MinimumTimeType = (CompletionTimeType)Enum.Parse(typeof(CompletionTimeType), m_dropTimeType.SelectedValue, true);
				}
				temp = 0;
				int.TryParse(m_textFailTime.Text, out temp);
				requirements.MaximumTime = temp;
				if(!string.IsNullOrEmpty(m_dropFailTimeType.SelectedValue))
				{
					requirements.MaximumTimeType = (CompletionTimeType)Enum.Parse(typeof(CompletionTimeType), m_dropFailTimeType.SelectedValue, true);
				}

				temp = 0;
				int.TryParse(m_textComputers.Text, out temp);
				requirements.CompleteRequired = temp;
				if(!string.IsNullOrEmpty(m_dropComputersOrPercent.SelectedValue))
				{
					requirements.CompleteRequiredType = (CompletionNumberType)Enum.Parse(typeof(CompletionNumberType), m_dropComputersOrPercent.SelectedValue, true);
				}
				return requirements;
			}
			set
			{
				this.EnsureChildControls();
				// SelectedIndex can only be set once items exist, and the two time drop-downs are
				// filled lazily here rather than in CreateChildControls.
				EnsureDropDownValues();
				m_textMinTime.Text = value.MinimumTime.ToString();
				// Hours maps to index 0 and any other time type to index 1 (minutes), matching the
				// item order added in EnsureDropDownValues.
				m_dropTimeType.SelectedIndex = (value.MinimumTimeType == CompletionTimeType.Hours) == true ? 0 : 1;
				m_textFailTime.Text = value.MaximumTime.ToString();
				m_dropFailTimeType.SelectedIndex = (value.MaximumTimeType == CompletionTimeType.Hours) == true ? 0 : 1;
				m_textComputers.Text = value.CompleteRequired.ToString();
				// Percent maps to index 0 and anything else to index 1, matching the item order in
				// CreateChildControls; Validate relies on index 0 meaning percent.
				m_dropComputersOrPercent.SelectedIndex = (value.CompleteRequiredType == CompletionNumberType.Percent) == true ? 0 : 1;
			}
		}
		#endregion
	
		#region CreateChildControls
		protected Table m_tableLayout = new Table();
		protected Label m_labelProceed = new Label();
		protected Label m_labelAfter = new Label();
		protected TextBox m_textMinTime = new TextBox();
		protected DropDownList m_dropTimeType = new DropDownList();
		protected Label m_labelAnd = new Label();
		protected TextBox m_textComputers = new TextBox();
		protected DropDownList m_dropComputersOrPercent = new DropDownList();
		protected Label m_labelCompleted = new Label();
		protected Label m_labelFail = new Label();
		protected Label m_labelFailAfter = new Label();
		protected TextBox m_textFailTime = new TextBox();
		protected DropDownList m_dropFailTimeType = new DropDownList();
		protected Panel m_divSpacerProceed = new Panel();
		protected Panel m_divSpacerFail = new Panel();
		/// <summary>
		/// OnLoad checks this control's Initialized flag so labels, widths and defaults are applied
		/// only once.
		/// </summary>
		protected Brareza.DotNetLib.UI.WebControls.InitializedViewControl m_initialized = new Brareza.DotNetLib.UI.WebControls.InitializedViewControl();

		//for localization
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskCompletionControl));

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// The style class is chosen from Enabled when the children are built, and the same
			// class is applied to the table and each input.
			string cssClass = "NonEditDisplay";
			if (this.Enabled == true)
			{
				cssClass = "EditDisplay";
			}				

			//Create Child Controls
			m_initialized.ID = "m_initialized";
			this.Controls.Add(m_initialized);

			m_tableLayout.ID = "m_tableLayout";
			this.Controls.Add(m_tableLayout);
			// The code below addresses rows 0 to 3, always at cell 0: proceed heading, proceed
			// inputs, fail heading, fail inputs.
			TableHelper.SetupTable(m_tableLayout, 1, 4);
			m_tableLayout.CssClass = cssClass;
			
			//Proceed text
			m_labelProceed.ID = "m_labelProceed";
			m_tableLayout.Rows[0].Cells[0].Controls.Add(m_labelProceed);

			//Empty Div
			m_divSpacerProceed.ID = "m_divSpacerProceed";
			m_tableLayout.Rows[1].Cells[0].Controls.Add(m_divSpacerProceed);
			
			//Proceed After
			m_labelAfter.ID = "m_labelAfter";
			m_divSpacerProceed.Controls.Add(m_labelAfter);
			
			m_textMinTime.ID = "m_textMinTime";
			m_dropTimeType.ID = "m_dropTimeType";
	
			m_textMinTime.Enabled = this.Enabled;
			m_dropTimeType.Enabled = this.Enabled;
			
			m_divSpacerProceed.Controls.Add(m_textMinTime);
			m_divSpacerProceed.Controls.Add(m_dropTimeType);

			m_textMinTime.CssClass = cssClass;
			m_dropTimeType.CssClass = cssClass;

			//You shouldn't ever be able to type in this textbox more than this
			m_textMinTime.MaxLength = 5;

			//And
			m_labelAnd.ID = "m_labelAnd";

			m_textComputers.ID = "m_textComputers";
			m_dropComputersOrPercent.ID = "m_dropComputersOrPercent";
			
			//Have completed
			m_labelCompleted.ID = "m_labelCompleted";
			
			m_textComputers.Enabled = this.Enabled;
			m_dropComputersOrPercent.Enabled = this.Enabled;

			m_dropComputersOrPercent.CssClass = cssClass;
			m_textComputers.CssClass = cssClass;
			
			//You shouldn't ever be able to type in this textbox more than this
			m_textComputers.MaxLength = 5;

			m_divSpacerProceed.Controls.Add(m_labelAnd);
			m_divSpacerProceed.Controls.Add(m_textComputers);
			m_divSpacerProceed.Controls.Add(m_dropComputersOrPercent);
			m_divSpacerProceed.Controls.Add(m_labelCompleted);
			
			//Fail text
			m_labelFail.ID = "m_labelFail";
			m_tableLayout.Rows[2].Cells[0].Controls.Add(m_labelFail);

			//Empty Div
			m_divSpacerFail.ID = "m_divSpacerFail";
			m_tableLayout.Rows[3].Cells[0].Controls.Add(m_divSpacerFail);
			
			//Fail after
			m_labelFailAfter.ID = "m_labelFailAfter";
			m_textFailTime.ID = "m_textFailTime";
			m_dropFailTimeType.ID = "m_dropFailTimeType";
			m_textFailTime.Enabled = this.Enabled;
			m_dropFailTimeType.Enabled = this.Enabled;
			m_textFailTime.CssClass = cssClass;
			m_dropFailTimeType.CssClass = cssClass;

			//You shouldn't ever be able to type in this textbox more than this
			m_textFailTime.MaxLength = 5;

			m_divSpacerFail.Controls.Add(m_labelFailAfter);
			m_divSpacerFail.Controls.Add(m_textFailTime);
			m_divSpacerFail.Controls.Add(m_dropFailTimeType);
			
			//set up the controls to work in conjunction with the disable tasks button
			m_dropComputersOrPercent.Attributes.Add("onchange", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			m_textComputers.Attributes.Add("onkeydown", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			m_textFailTime.Attributes.Add("onkeydown", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			m_textMinTime.Attributes.Add("onkeydown", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			m_dropTimeType.Attributes.Add("onchange", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			m_dropFailTimeType.Attributes.Add("onchange", "try {m_basePageDirtyCtrl.setDirty();} catch(e){}");
			
			//Clear out the items in the drop down lists
			m_dropComputersOrPercent.Items.Clear();
			//Add items to the drop down lists
			m_dropComputersOrPercent.Items.Add(new ListItem(_rm.GetString("percent"), CompletionNumberType.Percent.ToString()));	
			// Item order matters: Percent sits at index 0 and Number at index 1, and both the
			// Requirements setter and Validate use those indices.
			m_dropComputersOrPercent.Items.Add(new ListItem(_rm.GetString("computers"), CompletionNumberType.Number.ToString()));
		}

		/// <summary>
		/// Adds Hours (index 0) then Minutes (index 1) to each time drop-down, only when it is
		/// empty, so repeated calls from the Requirements setter do not duplicate items.
		/// </summary>
		protected virtual void EnsureDropDownValues()
		{
			//any drop down values that if empty need to be filled.
			if (m_dropTimeType.Items.Count == 0)
			{
				m_dropTimeType.Items.Add(new ListItem(_rm.GetString("hours"), CompletionTimeType.Hours.ToString()));	
				m_dropTimeType.Items.Add(new ListItem(_rm.GetString("minutes"), CompletionTimeType.Minutes.ToString()));
			}
			if (m_dropFailTimeType.Items.Count == 0)
			{
				m_dropFailTimeType.Items.Add(new ListItem(_rm.GetString("hours"), CompletionTimeType.Hours.ToString()));	
				m_dropFailTimeType.Items.Add(new ListItem(_rm.GetString("minutes"), CompletionTimeType.Minutes.ToString()));
			}
		}
		#endregion
		
		#region ITaskParameterEditCtrl Members
		/// <summary>
		/// Set once a non-null value has been assigned through ParameterValue; OnLoad then skips
		/// writing default requirements over it.
		/// </summary>
		private bool _parameterValueSet = false;
		public virtual object ParameterValue
		{
			get
			{
				return this.Requirements;
			}
			set
			{
				// A null value is ignored, leaving the controls and the flag unchanged, so OnLoad
				// still applies defaults.
				if (value != null)
				{
					this.Requirements = (ClientTaskCompletionRequirements)value;
					_parameterValueSet = true;
				}
			}
		}

		public virtual void InitializeParameterEdit(System.Attribute paramEditAttr, TaskPropertyInfo info)
		{
			//do nothing
		}
		#endregion

		#region Validate
		/// <summary>
		/// Checks run in order (completion count, minimum time, fail time, then their comparison)
		/// and the first failure throws. For example, percent selected with 150 fails the 1 to 100
		/// check, and text that does not parse becomes 0 and fails every lower bound.
		/// </summary>
		public virtual void Validate()
		{			
			//any constraints you want to put on the whole control
			int temp = 0;
			int.TryParse(m_textComputers.Text, out temp);
			int index = m_dropComputersOrPercent.SelectedIndex;

			if (index == 0)
			{
				if (temp < 1 || temp > 100)
				{
					//percent
					throw new UIValidationException(_rm.GetString("invalidpercentcomplete"));
				}
			}
			else if(temp < 1 || temp > MaxAmountOfComputers)
			{
				//integer
				throw new UIValidationException(_rm.GetString("invalidnumbercomplete"));
			}		
			
			int tempMin, tempFail;
			tempMin = 0;
			int.TryParse(m_textMinTime.Text, out tempMin);

			// With hours selected the valid range is 1 to 168; the next check applies 1 to 10080
			// when minutes is selected.
			if ((tempMin < 1 || tempMin > MaxAmountOfHoursToWait) &&  m_dropTimeType.SelectedIndex == 0)
			{
				throw new UIValidationException(_rm.GetString("invalidminhrs"));
			}
			if((tempMin < 1 || tempMin > 10080) && 1 == m_dropTimeType.SelectedIndex)
			{
				throw new UIValidationException(_rm.GetString("invalidmin"));
			}				

			tempFail = 0;
			int.TryParse(m_textFailTime.Text, out tempFail);
			if ((tempFail < 1 || tempFail > MaxAmountOfHoursToWait) &&  m_dropFailTimeType.SelectedIndex == 0)
			{
				throw new UIValidationException(_rm.GetString("invalidmaxhrs"));
			}
			if((tempFail < 1 || tempFail > 10080) && 1 == m_dropFailTimeType.SelectedIndex)
			{
				throw new UIValidationException(_rm.GetString("invalidmax"));
			}

			// Brings both times into one scale before comparing; for example 2 hours against 90
			// minutes becomes 120 against 90.
			tempMin = 0 == m_dropTimeType.SelectedIndex ? tempMin * 60 : tempMin;
			tempFail = 0 == m_dropFailTimeType.SelectedIndex ? tempFail * 60 : tempFail;

			// Equal times pass. For example, a minimum of 3 hours (180) with a fail time of 120
			// minutes gives 120 < 180 and throws.
			if (tempFail < tempMin)
			{
				throw new UIValidationException(_rm.GetString("mingreater"));
			}	
		}
		#endregion

		#region Asp.NET Events
		/// <summary>
		/// Child controls are ensured first so that the label and input fields referenced below are
		/// attached before they are filled.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.EnsureChildControls();

			// Labels, widths and padding are set only when the Initialized flag is not yet set.
			if (!m_initialized.Initialized)
			{
				//initialize control values and lables
				m_labelAfter.Text = _rm.GetString("after");
				m_labelAnd.Text = _rm.GetString("and");
				m_labelCompleted.Text = _rm.GetString("havecompleted");
				m_labelFail.Text = _rm.GetString("fail");
				m_labelFailAfter.Text = _rm.GetString("failafter");
				m_labelProceed.Text = _rm.GetString("proceed");

				m_textMinTime.Width = Unit.Pixel(35);
				m_textFailTime.Width = Unit.Pixel(35);
				m_textComputers.Width = Unit.Pixel(35);
				
				m_divSpacerProceed.Style.Add("padding-left", "8px");
				m_divSpacerFail.Style.Add("padding-left", "8px");

				// Defaults are written only if no parameter value was supplied, so a value
				// assigned before load survives.
				if (!_parameterValueSet)
				{
					//initialize to defaults
					this.Requirements = new ClientTaskCompletionRequirements();
				}
			}
		}

		/// <summary>
		/// Only the children are rendered, so the control emits no wrapping tag of its own around
		/// the table.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			base.RenderChildren(writer);	
		}
		#endregion
	}
}
