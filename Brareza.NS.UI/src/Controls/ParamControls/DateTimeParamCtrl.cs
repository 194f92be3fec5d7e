/*
 * Edits a query parameter as a date and time through a DateTimeCtrl added to the base class's
 * RHSPanel. Values are pushed from the bound parameter into the picker on DataBind and again on
 * OnPreRender, so the last push before rendering wins. DataUpdate writes the picker's value back
 * as a string, formatted with DateTimePattern when the parameter is a DateTimeParameter. The
 * Controls override calls EnsureChildControls so dateTimeCtrl exists before children are touched.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;

using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls;
using Brareza.Common.UI;

namespace Brareza.NS.UI.Controls.ParamControls
{
    [Obsolete( "This class will be removed or made internal to the platform." )]
    public class DateTimeParamCtrl : BaseParameterCtrl, Brareza.NS.UI.Controls.ParamControls.IParameterCtrl, System.Web.UI.INamingContainer
    {
		protected DateTimeCtrl dateTimeCtrl;

		public string CultureDateTimeFormat
		{
			get { 
				DateTimeFormatInfo dateFormatInfo  = DateTimeFormatInfo.CurrentInfo;
				// Long time pattern, then a space, then the long date pattern; under en-US this
				// gives "h:mm:ss tt dddd, MMMM d, yyyy".
				return string.Format("{0} {1}",dateFormatInfo.LongTimePattern, dateFormatInfo.LongDatePattern);
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls ();
			dateTimeCtrl = new DateTimeCtrl();
			dateTimeCtrl.ID = "dateTimeCtrl";
			RHSPanel.Controls.Add(dateTimeCtrl);
		}


		public override void DataBind()
		{
			SetDateControlValues();
			base.DataBind ();
		}

		private void SetDateControlValues()
		{
			try 
			{
				if(m_DataSource == null)
				{
					return; // Datasource is null
				}
				else if(m_DataSource is DateTimeParameter)
				{
					dateTimeCtrl.UpDown = ((DateTimeParameter)m_DataSource).UseUpDown;
					dateTimeCtrl.Format = ((DateTimeParameter)m_DataSource).Format;
					dateTimeCtrl.CustomFormat = ((DateTimeParameter)m_DataSource).CustomFormat;
					// A DateTimeParameter that is neither valid nor has a non-empty default shows
					// DateTime.Now instead of casting DateTimeValue.
					if(m_DataSource.IsValid || (m_DataSource.DefaultValue != null && m_DataSource.DefaultValue != string.Empty)) 
					{
						dateTimeCtrl.Value = (DateTime)((DateTimeParameter)m_DataSource).DateTimeValue; // value
					}
					else
					{
						dateTimeCtrl.Value = DateTime.Now; // Default
					}
				}
				else
				{
					// Other parameter types get the culture format and have their string Value
					// parsed; a null or empty Value shows the current time.
					dateTimeCtrl.CustomFormat = CultureDateTimeFormat;
					// The check and the parse are both on Value.
					if (m_DataSource.Value == null || m_DataSource.Value == string.Empty)
						dateTimeCtrl.Value = DateTime.Now; // Default
					else
						dateTimeCtrl.Value = DateTime.Parse(m_DataSource.Value);
				}
			} 
			catch (FormatException e)
			{
				// On an IErrorPage, a parse failure is added once as "Name: message" to the page's
				// error list; elsewhere it is rethrown.
				if (Page is Brareza.NS.UI.IErrorPage)
				{

					StringCollection coll = ((Brareza.NS.UI.IErrorPage)Page).GetErrorControl().ErrorsMessages;
					string message = m_DataSource.Name + ": " + e.Message;
					if (!coll.Contains(message))
						coll.Add(message);
				}
				else
				{
					throw;
				}
			}
		}

		public override ControlCollection Controls {
			get
			{
				EnsureChildControls();
				return base.Controls;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			SetDateControlValues();
			base.OnPreRender (e);
		}

		public override void DataUpdate(Parameter parameter)
		{
            EnsureChildControls();
			
			if(parameter is DateTimeParameter)
			{
				DateTimeParameter param = (DateTimeParameter)parameter;
				parameter.Value = dateTimeCtrl.Value.ToString( param.DateTimePattern );	
			}
			else
			{
				// With no pattern, ToString() uses the current culture's default format.
				parameter.Value = dateTimeCtrl.Value.ToString();
			}
		}

    }
}
