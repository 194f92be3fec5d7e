/*
 * Lets a page choose resources in a modal browser dialog and read the choice back on postback.
 * Show writes the current selection as XML into a hidden text box. It also registers a script
 * that, when the page loads, opens the dialog with that XML, stores what the dialog returns in a
 * second hidden box, and clicks a hidden button. The postback from that button runs
 * ProcessDialogReturned_Click, which parses the returned XML into SelectedResources and raises
 * Apply, or raises Cancel when nothing came back. The selection is kept in view state under a key
 * that starts with UniqueID.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.Exceptions;
using System.Xml;


namespace Brareza.AssetContractCommon.Controls.Pickers
{
	/// <summary>
	///		Server control to provide an Resource picker control.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:ResourcePickerPopupCtrlEx runat=server></{0}:ResourcePickerPopupCtrlEx>")]
	public class ResourcePickerPopupCtrlEx : System.Web.UI.WebControls.WebControl
	{

		#region Fields
		/// <summary>
		/// These four hidden children connect the server and the dialog script, which finds them by
		/// client ID.
		/// </summary>
		protected System.Web.UI.WebControls.Button ProcessDialogReturned;
		protected System.Web.UI.WebControls.TextBox DialogInputParamsXml;
		protected System.Web.UI.WebControls.Button PopupDialogWithParams;
		protected System.Web.UI.WebControls.TextBox DialogReturnedValue;
		#endregion


		#region Events
		/// <summary>
		/// Raised after the returned XML has been parsed into SelectedResources.
		/// </summary>
		[ Browsable(true), Description("Raised once the user has clicked Apply on the dialog.")]
		public event EventHandler Apply;
		/// <summary>
		/// Raised when the dialog returns an empty string or "undefined".
		/// </summary>
		public event EventHandler Cancel;
		#endregion


		#region Override
		protected override void CreateChildControls() 
		{
			Controls.Clear();

			base.CreateChildControls();

			ProcessDialogReturned = new Button();
			ProcessDialogReturned.ID = "ProcessDialogReturned";
			this.Controls.Add(ProcessDialogReturned);
			ProcessDialogReturned.Style.Add("style", "VISIBILITY: hidden");
			ProcessDialogReturned.Text = "Hidden";
			ProcessDialogReturned.Width = Unit.Pixel(0);

			DialogInputParamsXml = new Common.UI.Controls.FilteredTextBox();
			DialogInputParamsXml.ID = "DialogInputParamsXml";
			this.Controls.Add(DialogInputParamsXml);
			DialogInputParamsXml.Style.Add("style", "VISIBILITY: hidden");
			DialogInputParamsXml.Text = "Hidden";
			DialogInputParamsXml.Width = Unit.Pixel(0);

			PopupDialogWithParams = new Button();
			PopupDialogWithParams.ID = "PopupDialogWithParams";
			this.Controls.Add(PopupDialogWithParams);
			PopupDialogWithParams.Style.Add("style", "VISIBILITY: hidden");
			PopupDialogWithParams.Text = "Hidden";
			PopupDialogWithParams.Width = Unit.Pixel(0);

			DialogReturnedValue = new Common.UI.Controls.FilteredTextBox();
			DialogReturnedValue.ID = "DialogReturnedValue";
			this.Controls.Add(DialogReturnedValue);
			DialogReturnedValue.Style.Add("style", "VISIBILITY: hidden");
			DialogReturnedValue.Text = "Hidden";
			DialogReturnedValue.Width = Unit.Pixel(0);


			// The hidden button's click is the only path by which the dialog's result reaches the
			// server.
			ProcessDialogReturned.Click += new EventHandler(ProcessDialogReturned_Click);

			this.ChildControlsCreated = true;
		}


		protected override void OnLoad( EventArgs e ) 
		{
			base.OnLoad (e);

			EnsureChildControls();

			// This only replaces a missing collection, so a selection restored from view state is
			// kept.
			if(SelectedResourcesGuids == null)
				SelectedResourcesGuids = new GuidCollection();
		}
		#endregion



		#region Protected Methods
		protected void OnApply(object sender, EventArgs e) 
		{
			// Does nothing when no handler is attached.
			if( Apply != null)
				Apply(this, e);
		}

		protected void OnCancel(object sender, EventArgs e) 
		{
			if( Cancel != null)
				Cancel(this, e);
		}
		#endregion



		#region Public Methods
		/// <summary>
		/// Must be called on the request whose rendered page should open the dialog, because the
		/// script runs when that page loads.
		/// </summary>
		public void Show() 
		{
			try 
			{
				EnsureChildControls();
				if(SelectedResourcesGuids == null)
					SelectedResourcesGuids = new GuidCollection();

				// The page's javascript handles this control's event by opening an independant popup window.
				// To do this the javascript requires an XML document which we have to create here.
				DialogInputParamsXml.Text = "";
		
				// XML is written only for a non-empty selection; for example, two GUIDs give a
				// Resources element with two Resource children. Otherwise the dialog receives an
				// empty string.
				if(SelectedResources.Count > 0)
				{
					// Create an XML document with raw data
					System.IO.StringWriter stringWriter = new System.IO.StringWriter();
					System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stringWriter);
					xmlWriter.Formatting = System.Xml.Formatting.Indented;
					xmlWriter.WriteStartElement("Resources");
					
					foreach( Guid guid in SelectedResources ) 
					{ 
						xmlWriter.WriteStartElement("Resource");
						// Format "B" writes the GUID in braces, and the same guid attribute is
						// read back when the dialog returns.
						xmlWriter.WriteAttributeString("guid", guid.ToString("B"));
						xmlWriter.WriteEndElement();
					}
					
					xmlWriter.WriteEndElement();
					
					DialogInputParamsXml.Text = stringWriter.ToString();
				}

				// Create javascript that will open an added resource picker dialog.
				String dialogInputParamsXmlClientId = DialogInputParamsXml.ClientID;
				String DialogReturnedValueClientId = DialogReturnedValue.ClientID;
				String ProcessDialogReturnedClientId = ProcessDialogReturned.ClientID;
				
				String pathToDlg = "/Brareza/NS/Admin/Collections/dlgResourcePicker.aspx";
				// Registers the script at most once per control per page.
				if (!Page.ClientScript.IsClientScriptBlockRegistered(UniqueID + "_PopupDialog"))
				{
					System.Text.StringBuilder retVal = new System.Text.StringBuilder();
					// The placeholders are {0} for the input box ID, {1} for the dialog path, {2}
					// for the return box ID and {3} for the hidden button ID. The script replaces
					// the page's onload handler, ignores any error from resizeControls, and then
					// clicks the button to post back.
					String fm = "\r\n\t\t\t\t\t\t<script language=\"javascript\">\r\n\t\t\t\t\t\t\tonload=PopupResourcePicker;\r\n\t\t\t\t\t\t\tfunction PopupResourcePicker()\r\n\t\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t\ttry {{resizeControls();}} catch(e) {{}}\r\n\r\n\t\t\t\t\t\t\t\tvar sTask; \r\n\t\t\t\t\t\t\t\tvar sParams;\r\n\t\t\t\t\t\t\t\tsParams = document.getElementById(\"{0}\").value;\r\n\r\n\t\t\t\t\t\t\t\tsTask = showModalDialog(\"{1}\", sParams, \r\n\t\t\t\t\t\t\t\t\t\t\t\"dialogHeight:555px;dialogWidth:500px;resizable:no;scroll:no;help:no;center:no;\");\r\n\r\n\t\t\t\t\t\t\t\tdocument.getElementById(\"{2}\").value = sTask;\r\n\t\t\t\t\t\t\t\tdocument.getElementById(\"{3}\").click()\r\n\t\t\t\t\t\t\t}}\r\n\t\t\t\t\t\t</script>";
					retVal.AppendFormat(fm, 
						dialogInputParamsXmlClientId, 
						pathToDlg, 
						DialogReturnedValueClientId, 
						ProcessDialogReturnedClientId );
					Page.ClientScript.RegisterClientScriptBlock(GetType(), UniqueID + "_PopupDialog", retVal.ToString());
				}
			}
			catch( Exception e )
			{
				// Any failure while preparing the dialog is wrapped in a single exception with a
				// message.
				throw new BrireRenException("The Resource Picker control failed to show the dialog.", e);
			}
		}
		#endregion


		#region Events
		private void ProcessDialogReturned_Click(object sender, EventArgs e) 
		{
			String ssDialogReturnedValue = "";
			try 
			{
				ssDialogReturnedValue = DialogReturnedValue.Text;
				// The list is cleared before the result is checked, so a cancelled dialog also
				// leaves SelectedResources empty.
				SelectedResources.Clear();

				// If the Dialog Text is empty or undefined, the user most likely clicked Cancel in the picker.
				if( ssDialogReturnedValue != "" && ssDialogReturnedValue != "undefined" )
				{						
					XmlDocument xmldoc = new XmlDocument();
					// With no resolver, DTDs or external entities named in the returned text are
					// not loaded.
					xmldoc.XmlResolver = null;
					xmldoc.LoadXml(ssDialogReturnedValue);

					// Finds Resource elements at any depth in the document.
					XmlNodeList nodeList = xmldoc.SelectNodes("//Resource");
					
					foreach( XmlNode item in nodeList ) 
					{
						// Fetch the node values
						string nodeGuid = "";
						// Resource elements without a guid attribute are skipped. A guid value
						// that cannot be parsed throws, and the error is wrapped below.
						if( item.Attributes["guid"] != null )
						{
							nodeGuid = item.Attributes["guid"].Value;
							SelectedResources.Add(new Guid(nodeGuid));
						}
					}

					OnApply( sender, e );
				}
				else
				{
					OnCancel(sender, e);
				}
			}
			catch( Exception ex )
			{
				throw new BrireRenException("Failed to process the return arguments of the dialog.", ex);
			}
		}
		#endregion


		#region Public Properties

		public GuidCollection SelectedResources 
		{
			get { return SelectedResourcesGuids; }
			// Stores a copy, so later changes to the caller's collection do not affect this
			// control. A null value throws.
			set { SelectedResourcesGuids = value.Copy(); }
		}


		#endregion


		#region Private Properties
		private GuidCollection SelectedResourcesGuids 
		{
			// The UniqueID prefix keeps the selections of several pickers on one page apart.
			get { return (GuidCollection)ViewState[ UniqueID + "SelectedResourcesGuids" ]; }
			set { ViewState[ UniqueID + "SelectedResourcesGuids" ] = value; }
		}


		#endregion
	}
}
