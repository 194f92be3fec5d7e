/*
 * Renders a numeric spinner: a text input beside up and down image buttons, laid out in nested
 * tables. Its client behaviour comes from a script stored as a resource and written into the page
 * at most once. MaximumValue, MinimumValue, Value and StepBy are kept in ViewState and fall back
 * to their DefaultValue attributes. The control registers for post-back data, so LoadPostData
 * reads the text input on each post-back and updates Value. When it reports a change, the page
 * calls RaisePostDataChangedEvent, which fires ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Resources;

using Brareza.NS.Utilities;

using System.Web.UI;
using System.Web.UI.WebControls;

using System.Runtime.InteropServices;

namespace Brareza.NS.UI.Controls
{
	[Guid("c9a7285e-dfcb-4409-b3e0-4e8396867e53")]
	[DefaultProperty("Value"), ToolboxData("<{0}:SpinnerControl runat=server></{0}:SpinnerControl>")]
	public class SpinnerControl : WebControl, IPostBackDataHandler, INamingContainer
	{

		[DefaultValue(100), Category("Appearance"), Description("The maximum value the spinner supports")]
		public int MaximumValue
		{
			get
			{
				// When unset, the getter reads the default from the property's own DefaultValue
				// attribute and writes it into ViewState. For example, an unset MaximumValue
				// returns 100, and ViewState then holds 100.
				object obj = ViewState["MaximumValue"];
				if (obj == null)
				{
					System.ComponentModel.AttributeCollection attributes = TypeDescriptor.GetProperties(this)["MaximumValue"].Attributes;
					DefaultValueAttribute attribute = (DefaultValueAttribute)attributes[typeof(DefaultValueAttribute)];
					obj = attribute.Value;
					ViewState["MaximumValue"] = obj;
				}
				return (int)obj;
			}
			set { ViewState["MaximumValue"] = value; }
		}
		[DefaultValue(0), Description("The minimum value the spinner supports"), Category("Appearance")]
		public int MinimumValue
		{
			get
			{
				// Same attribute fallback as MaximumValue, giving 0 when unset.
				object obj = ViewState["MinimumValue"];
				if (obj == null)
				{
					System.ComponentModel.AttributeCollection attributes = TypeDescriptor.GetProperties(this)["MinimumValue"].Attributes;
					DefaultValueAttribute attribute = (DefaultValueAttribute)attributes[typeof(DefaultValueAttribute)];
					obj = attribute.Value;
					ViewState["MinimumValue"] = obj;
				}
				return (int)obj;
			}
			set { ViewState["MinimumValue"] = value; }
		}
		[Description("The current value of the spinner"), DefaultValue(0), Category("Appearance")]
		public int Value
		{
			get
			{
				object obj = ViewState["Value"];
				if (obj == null)
				{
					System.ComponentModel.AttributeCollection attributes = TypeDescriptor.GetProperties(this)["Value"].Attributes;
					DefaultValueAttribute attribute = (DefaultValueAttribute)attributes[typeof(DefaultValueAttribute)];
					obj = attribute.Value;
					ViewState["Value"] = obj;
				}
				return (int)obj;
			}
			set { ViewState["Value"] = value; }
		}
		[Description("The value that the spinner increases/decreases by each click"), DefaultValue(1), Category("Appearance")]
		public int StepBy
		{
			get
			{
				// Same attribute fallback, giving 1 when unset; the value is rendered as the text
				// input's step attribute.
				object obj = ViewState["StepBy"];
				if (obj == null)
				{
					System.ComponentModel.AttributeCollection attributes = TypeDescriptor.GetProperties(this)["StepBy"].Attributes;
					DefaultValueAttribute attribute = (DefaultValueAttribute)attributes[typeof(DefaultValueAttribute)];
					obj = attribute.Value;
					ViewState["StepBy"] = obj;
				}
				return (int)obj;
			}
			set { ViewState["StepBy"] = value; }
		}

		/// <summary>
		/// The resource manager is excluded from serialization and re-created on demand by ResMgr.
		/// </summary>
		[NonSerialized]
		Brareza.NS.Utilities.BrarezaResourceManager		m_resMgr;

		Brareza.NS.Utilities.BrarezaResourceManager		ResMgr
		{
			get
			{
				// Creation is guarded by a lock on the control, so concurrent callers share a
				// single instance.
				lock (this)
				{
					if (this.m_resMgr == null)
					{
						// GetType is used, so a subclass looks up resources against its own type.
						this.m_resMgr = new Brareza.NS.Utilities.BrarezaResourceManager(this.GetType());
					}

					return this.m_resMgr;
				}
			}
		}


		public SpinnerControl()
		{
			// The same Width is later written as the text input's style width.
			this.Width = new Unit(30, System.Web.UI.WebControls.UnitType.Pixel);
		}




		protected override void OnInit(EventArgs e)
		{
			if (this.Page != null)
			{
				// The text input is named ClientID plus :tbNumber, not the UniqueID. Without this
				// registration the page would not match any posted field to the control, and
				// LoadPostData would not be called.
				this.Page.RegisterRequiresPostBack(this);
			}

			base.OnInit(e);
		}



		protected override void RenderContents(HtmlTextWriter output)
		{
			// The shared script is written before the markup, ahead of the first spinner that uses
			// its functions.
			this.WriteScript(output);
			
			base.RenderChildren(output);
			
			//Build the controls programmatically..
			
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			// The outer table carries the ClientID and UniqueID; the posted value comes from the
			// inner text input.
			output.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
			output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			output.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "0px");
			output.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
			output.RenderBeginTag(HtmlTextWriterTag.Table);

			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			
			output.RenderBeginTag(HtmlTextWriterTag.Td); //Outertable column1

			//Create the textbox
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_tbNumber");
			// LoadPostData looks up the posted value under this name first.
			output.AddAttribute(HtmlTextWriterAttribute.Name, this.ClientID + ":tbNumber");
			output.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			output.AddAttribute(HtmlTextWriterAttribute.Value, this.Value.ToString());
			// value_Changed receives the input's ID and a localized message taken from the
			// resources.
			string valuechanged = string.Format("value_Changed('{0}', '{1}')", this.ClientID + "_tbNumber", ResMgr.GetString("non_numeric_message") );
			output.AddAttribute("onchange", valuechanged);
			output.AddAttribute("onkeypress", "UpDown_KeyDown('" + this.ClientID + "_tbNumber')");
			output.AddAttribute("onblur", "if (this.value == '') this.value = '0';");
			output.AddAttribute("min", this.MinimumValue.ToString());
			output.AddAttribute("max", this.MaximumValue.ToString());
			output.AddAttribute("step", this.StepBy.ToString());
			// The maximum length is the digit count of MaximumValue: 100 gives "100", so 3
			// characters.
			output.AddAttribute(HtmlTextWriterAttribute.Maxlength, this.MaximumValue.ToString().Length.ToString());
			output.AddStyleAttribute(HtmlTextWriterStyle.Width, this.Width.ToString());
			output.RenderBeginTag(HtmlTextWriterTag.Input);
			output.RenderEndTag();
			
			output.RenderEndTag(); //End of Outertable column1

			//Render a nested table for the up/down controls
			output.RenderBeginTag(HtmlTextWriterTag.Td); //Outertable column2
			
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_updownInnerTable");
			output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			output.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "0px");
			output.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
			output.RenderBeginTag(HtmlTextWriterTag.Table);
			
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			
			//Create the up image
			output.RenderBeginTag(HtmlTextWriterTag.Td); //Innertable row1, column 1
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_imgUp");
			// An image input would submit the form when clicked. The click handlers return false
			// after stepping the value, so no post-back happens.
			output.AddAttribute(HtmlTextWriterAttribute.Type, "image");
			output.AddAttribute(HtmlTextWriterAttribute.Name, this.ClientID + ":imgUp");
			output.AddAttribute("ondblclick", "UpDown_Up('" + this.ClientID + "_tbNumber'); return false;");
			// The button images use a root-relative path.
			output.AddAttribute(HtmlTextWriterAttribute.Src, "/Brareza/images/imgUpButton.gif");
			output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Onclick, "UpDown_Up('" + this.ClientID + "_tbNumber'); return false;");
			output.AddAttribute("language", "javascript");
			output.AddStyleAttribute(HtmlTextWriterStyle.Height, "11px");
			output.AddStyleAttribute(HtmlTextWriterStyle.Width, "16px");
			output.RenderBeginTag(HtmlTextWriterTag.Input);
			output.RenderEndTag();
			output.RenderEndTag(); //End Innertable row1, column 1
			
			output.RenderEndTag(); //End Innertable row1
			
			//-------------------------
			
			output.RenderBeginTag(HtmlTextWriterTag.Tr);

			//Create the down image
			output.RenderBeginTag(HtmlTextWriterTag.Td); //Innertable row2, column 1
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_imgDown");
			output.AddAttribute(HtmlTextWriterAttribute.Type, "image");
			output.AddAttribute(HtmlTextWriterAttribute.Name, this.ClientID + ":imgDown");
			output.AddAttribute("ondblclick", "UpDown_Down('" + this.ClientID + "_tbNumber'); return false;");
			output.AddAttribute(HtmlTextWriterAttribute.Src, "/Brareza/images/imgDownButton.gif");
			output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Onclick, "UpDown_Down('" + this.ClientID + "_tbNumber'); return false;");
			output.AddAttribute("language", "javascript");
			output.AddStyleAttribute(HtmlTextWriterStyle.Height, "11px");
			output.AddStyleAttribute(HtmlTextWriterStyle.Width, "16px");
			output.RenderBeginTag(HtmlTextWriterTag.Input);
			output.RenderEndTag();
			output.RenderEndTag(); //End Innertable row2, column 1

			output.RenderEndTag(); //End Innertable row2

			//------------------------

			output.RenderEndTag(); //End of Innertable
			output.RenderEndTag(); //End of Outertable column2
			output.RenderEndTag(); //End of Outertable Row1
			output.RenderEndTag(); //End of Outertable
		}

		private void WriteScript(HtmlTextWriter output)
		{
			// The script is written at most once per page. The first spinner registers an empty
			// block under a fixed key and writes the resource script itself; later spinners see
			// the key and skip. If the resource is empty, nothing is registered, and each later
			// spinner checks again.
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(SpinnerControl), "UpDown_RegisterOnceFunction"))
			{
				string script = ResMgr.GetString("script_nonlocalized");
				if (!string.IsNullOrEmpty(script))
				{
					this.Page.ClientScript.RegisterClientScriptBlock(
						typeof(SpinnerControl),
						"UpDown_RegisterOnceFunction",
						""); //Output as nothing
					output.Write(script);
				}
			}
		}

		public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			try 
			{
				string newValue;
				// Old and new values are compared as text. A posted "007" against a stored 7
				// counts as a change and is parsed back to 7.
				string strOldValue = this.Value.ToString();

				newValue = postCollection[this.ClientID + ":tbNumber"];
				// fall back to the default key when the ClientID key is not posted..
				if (newValue == null)
				{
					// postDataKey is the UniqueID, which can differ from ClientID when the control
					// sits inside naming containers.
					newValue = postCollection[postDataKey + ":tbNumber"];
				}

				// A missing key leaves newValue null. The stored value is then kept and no change
				// is reported.
				if (newValue != null && strOldValue != newValue)
				{
					// int.Parse throws on non-numeric or out-of-range text, which sends control to
					// the catch block.
					this.Value = int.Parse(newValue);
					return true; //We changed the value..
				}

				return false;
			}
			catch (Exception ex)
			{
				Brareza.NS.Logging.EventLog.ReportException("LoadPostData", ex);
				// Non-numeric or overflowing input is logged and replaced with 0. The
				// method still reports a change, so ValueChanged fires.
				this.Value = 0;
				return true; //We changed the value..
			}
		}

		public void RaisePostDataChangedEvent()
		{
			// Signal that we have a change event
			if (ValueChanged != null)
			{
				// Fires only when LoadPostData returned true and there is at least one subscriber.
				ValueChanged(this, new EventArgs());
			}
		}

		public event EventHandler ValueChanged;

	}

}
