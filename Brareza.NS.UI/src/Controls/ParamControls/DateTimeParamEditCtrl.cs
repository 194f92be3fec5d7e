/*
 * Edits a date/time query parameter. The control lays out a two-column table of labels and fields
 * for format, prompt, custom format, default value and an up/down checkbox. A DateTimeParameter
 * assigned to DataSource is copied into those fields during data binding. CreateParameter reads
 * them back into a new DateTimeParameter and rewrites a literal default value into the parameter's
 * own date pattern. The Controls getter and LoadViewState both force child creation, so the fields
 * exist whenever they are read.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Query;
using System.Resources;
using System.Globalization;
using Brareza.Common.UI.Controls;
using Brareza.Database;
using Parameter = Brareza.NS.StandardItems.Query.Parameter;

namespace Brareza.NS.UI.Controls.ParamControls
{
	[System.Runtime.InteropServices.GuidAttribute("0d054b72-1a3a-4870-9eb4-d0e996e1406f")]
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class DateTimeParamEditCtrl : WebControl, IParamEditCtrl, INamingContainer
	{
		// Internal Members
		private DateTimeParameter	m_DataSource;		

		private BrarezaResourceManager rm;

		private Label lbType;
		private Label lbPrompt;
		private TextBox tbPrompt;
		private DropDownList listFormat;
		private Label lbCustomFormat;
		private TextBox tbCustomFormat;
		private CheckBox cbUpDown;
		private Label lbDefaultValue;
		private TextBox tbDefaultValue;

		public DateTimeParamEditCtrl() : base()
		{
			// One resource manager keyed to this type supplies every label, tooltip, list text and
			// error message.
			rm = new BrarezaResourceManager(typeof(DateTimeParamEditCtrl));
		}

		#region Methods


		protected override void LoadViewState(object savedState)
		{
			// The child fields are created before view state is restored, so posted values have
			// controls to land in.
			EnsureChildControls();
			base.LoadViewState (savedState);
		}

		protected override void CreateChildControls() 
		{
			// Clearing first keeps repeated creation from duplicating children. The literals open
			// and close table cells around each label and field.
			Controls.Clear();
			Literal open = new Literal();
			open.ID="l1";
			open.Text = "\n<!-------------- START DateTimeParamEditCtrl --------------------------------->\n";			
			open.Text += "<table><tr valign='middle'><td>";
			Controls.Add(open);

			lbType= new Label();
			lbType.Text = rm.GetString("lbType");
			lbType.CssClass="txtFldLabel";
			Controls.Add(lbType);


			Literal open1 = new Literal();
			open1.ID="l101";
			open1.Text = "</td><td>";
			Controls.Add(open1);
			

			listFormat = new DropDownList();
			listFormat.ID = "listFormat";
			// Item values are enum member names. CreateParameter parses them back with Enum.Parse,
			// and OnDataBinding matches them against Format.ToString().
			listFormat.Items.Add(new ListItem(rm.GetString("LongDate"), DateTimeParameter.DateTimeFormat.LongDate.ToString()));
			listFormat.Items.Add(new ListItem(rm.GetString("ShortDate"), DateTimeParameter.DateTimeFormat.ShortDate.ToString()));
			listFormat.Items.Add(new ListItem(rm.GetString("Time"), DateTimeParameter.DateTimeFormat.Time.ToString()));
			listFormat.Items.Add(new ListItem(rm.GetString("Custom"), DateTimeParameter.DateTimeFormat.Custom.ToString()));
			listFormat.SelectedIndex = 0;
			Controls.Add(listFormat);

			Literal open2 = new Literal();
			open2.ID="l102";
			open2.Text = "</td></tr><tr><td valign='middle'>";
			Controls.Add(open2);
			
			lbPrompt = new Label();
			lbPrompt.Text = rm.GetString("lbPrompt");
			lbPrompt.CssClass="txtFldLabel";
			Controls.Add(lbPrompt);
           
            Literal open2a = new Literal();
            open2a.ID = "l22";
            open2a.Text = "</td><td>";
            Controls.Add(open2a);

			tbPrompt = new FilteredTextBox();
			tbPrompt.ID="tbPrompt";
			tbPrompt.ToolTip= rm.GetString("tbPromptTT");
			tbPrompt.Text = String.Empty;
			Controls.Add(tbPrompt);

			Literal open3 = new Literal();
			open3.ID="l4";
			open3.Text = "</td></tr><tr><td valign='middle'>";
			Controls.Add(open3);
			
			lbCustomFormat = new Label();
			lbCustomFormat.Text = rm.GetString("lbCustomFormat");
			lbCustomFormat.CssClass="txtFldLabel";			
			Controls.Add(lbCustomFormat);
            
            Literal open4a = new Literal();
            open4a.ID = "l2";
            open4a.Text = "</td><td>";
            Controls.Add(open4a);

			tbCustomFormat = new FilteredTextBox();
			tbCustomFormat.ID = "tbCustomFormat";
			// Backslash-escaped colons are literal characters rather than the culture's time
			// separator.
			tbCustomFormat.Text = "yyyy-MM-dd HH\\:mm\\:ss";
			tbCustomFormat.ToolTip= rm.GetString("tbCustomFormatTT");
			Controls.Add(tbCustomFormat);

			Literal open5 = new Literal();
			open5.ID="l44";
			open5.Text = "</td></tr><tr><td valing='middle'>";
			Controls.Add(open5);
						
			lbDefaultValue = new Label();
			lbDefaultValue.CssClass="txtFldLabel";
			lbDefaultValue.Text = rm.GetString("lbDefaultValue");
			Controls.Add(lbDefaultValue);
            Literal open5a = new Literal();
            open5a.ID = "l5";
            open5a.Text = "</td><td>";
            Controls.Add(open5a);
			   
			
			tbDefaultValue = new FilteredTextBox();
			tbDefaultValue.ToolTip= rm.GetString("tbDefaultValueTT");
			Controls.Add(tbDefaultValue);
			Literal open6 = new Literal();
			open6.ID="l3";
			open6.Text =  "</td></tr><tr><td colspan='2'>";
			Controls.Add(open6);

			cbUpDown = new CheckBox();
			cbUpDown.ID = "cbUpDown";
			cbUpDown.ToolTip= rm.GetString("cbUpDownTT");
			cbUpDown.Text = rm.GetString("cbUpDown");
			cbUpDown.Checked = true;
			Controls.Add(cbUpDown);

			Literal open7 = new Literal();
			open7.ID="l6";
			open7.Text =  "</td></tr></table><!---------------------END ParameterEditControl ----------------->\n\n";
			Controls.Add(open7);

		}

		override public ControlCollection Controls
		{
			get 
			{
				EnsureChildControls();
				return base.Controls;
			}
		}

		#endregion

		#region Public Properties
		public Parameter DataSource
		{
			set
			{
				// There is no getter. Null, or any parameter that is not a DateTimeParameter,
				// throws.
				m_DataSource = value as DateTimeParameter;
				if( m_DataSource == null )
				{
					throw new Brareza.NS.Exceptions.BrireRenException("DataTimeParamEditCtrl can only be bound to a DateTimeParameter.");
				}
			}
		}

		protected override void OnDataBinding(EventArgs e)
		{
			EnsureChildControls();
			if (m_DataSource != null)
			{
				// Clears the selection first, so only the item matching Format ends up selected;
				// if none matches, no item is marked selected.
				listFormat.SelectedIndex = -1;
				foreach (ListItem li in listFormat.Items)
				{
					if (li.Value == m_DataSource.Format.ToString())
					{
						li.Selected = true;
					}
				}
				
				tbPrompt.Text = m_DataSource.PromptValue;
				tbCustomFormat.Text = m_DataSource.CustomFormat;
				cbUpDown.Checked = m_DataSource.UseUpDown;
				tbDefaultValue.Text= m_DataSource.DefaultValue;
			}

			base.OnDataBinding(e);
		}

		#endregion

		#region IParameterEditCtrl Members

		public Parameter CreateParameter(string name)
		{
			EnsureChildControls();

			// create .net DateTime default value; 
			string defaultVal = "";
			// Enum.Parse throws if the selected value is not a member name of the format enum.
			DateTimeParameter.DateTimeFormat df = (DateTimeParameter.DateTimeFormat)Enum.Parse(typeof(DateTimeParameter.DateTimeFormat),listFormat.SelectedValue);
			// A blank or whitespace-only entry leaves the default empty.
			if (tbDefaultValue.Text.Trim() != string.Empty)
			{
				// Any '%' in the text skips parsing, so the entry is stored exactly as typed,
				// untrimmed.
				if( tbDefaultValue.Text.IndexOf('%') == -1 )								//it's not a parameterized string
				{
					try
					{
						// This throwaway parameter exists only to supply DateTimePattern for the
						// chosen format, so the stored default is written in the parameter's own
						// pattern.
						DateTimeParameter d = new DateTimeParameter("dummy");
						d.Format = df;
						d.CustomFormat = tbCustomFormat.Text;
						if (df == DateTimeParameter.DateTimeFormat.Custom)
						{
							// In Custom mode the text must match the custom format exactly under
							// the invariant culture. Other formats are parsed with DateTime.Parse
							// under the current culture.
							string mydate = DateTime.ParseExact(tbDefaultValue.Text, tbCustomFormat.Text,System.Globalization.CultureInfo.InvariantCulture).ToString(d.DateTimePattern);
							defaultVal = mydate;
						}
						else
						{
							defaultVal = DateTime.Parse(tbDefaultValue.Text).ToString(d.DateTimePattern);
						}
					}
					catch (FormatException fe)
					{
						// Only FormatException is wrapped in the localized message.
						throw new Brareza.NS.Exceptions.BrireRenException(rm.GetString("UnableToParseDefaultValue"),fe);
					}

				}
				else
				{
					defaultVal = tbDefaultValue.Text;
				}
						
			}
			
			// Prompt is always true, and the custom format is copied even when another format is
			// selected.
			DateTimeParameter dateTime = new DateTimeParameter(name, defaultVal);
			dateTime.Format = df;
			dateTime.CustomFormat = tbCustomFormat.Text;
			dateTime.UseUpDown = cbUpDown.Checked;
			dateTime.Prompt = true;
			dateTime.PromptValue = tbPrompt.Text;
			return dateTime;
		}

		public string ListDisplayName
		{
			get
			{
				return rm.GetString("Date/Time");
			}
		}

		public Type CreatedParameterType
		{
			get
			{
				return typeof(DateTimeParameter);
			}
		}

		public string Description
		{
			get
			{
				return rm.GetString("Description");
			}
		}

		#endregion
	}
}
