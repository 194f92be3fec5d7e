using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Text;
using Brareza.Common;
namespace Brareza.WebControls
{
	/// <summary>
	/// This Class Represents a presonalization Control. All of the personilzable controls registers their 
	/// personilzable methods in a hash table belonging to this control
	/// </summary>
	[
	ToolboxData("<{0}:PersonalizationControl runat=server></{0}:PersonalizationControl>"),
	ToolboxBitmap(typeof(Brareza.WebControls.PersonalizationControl), "PersonalizationControl.PersonalizationControl.bmp"),
	DefaultProperty("Text"),
	Designer(typeof (Brareza.WebControls.PersonalizationControlDesigner))
	]
	[System.Runtime.InteropServices.Guid("BA74CC27-EFC6-4689-8E7B-673B30BF76D8")]
	[RenderCssAndJSFiles(false, true)]
	public class PersonalizationControl : BrarezaCompositeControl
	{

		private IPersonalizationProvider _storage;

		/// <summary>
		/// Personalization provider to use when loading and saving settings.
		/// </summary>
		[
			Bindable(true),
				Category("Brareza"),
				DefaultValue(""),
				Localizable(false),
				Description("Personalization provider to use when storing settings.")
		]
		public IPersonalizationProvider PersonalizationProvider
		{
			get {return _storage;}
			set {_storage = value;}
		}

		// Using a Hashtable to keep a list in the (unique id):(client callback event) format.
		private Hashtable ht_UniqueId_Methods_2_Register = new Hashtable(20);

		/// <summary>
		/// Constructor
		/// </summary>
		public PersonalizationControl()
		{
			this.EnableScriptManager = true; 
		}

		/// <summary>
		/// Tells the server to save the personalized content for the specified Id
		/// Why: when comfiguration is saved, it sends all personillzable items
		/// to the server to save to database so when they configuration is loaded
		/// the same items can be retrived for each controls
		/// </summary>
		/// <param name="id">an unique identifier for a particular item such as id + username</param>
		/// <param name="personalizedItems">personalized items</param>
		/// <returns>whether the operation is successful or not</returns>
		public bool SavePersonalizedItems(string id, string personalizedItems)
		{
			try
			{
		 		// Any failure, including a missing provider, is reported as false instead of being
		 		// thrown.
		 		PersonalizationProvider.SavePersonalizedItems(id, personalizedItems);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Tells the server to retrive all personalized objects for speceified unique id
		/// typically include: id and username.
		/// Why: When configuration is first loaded, all personalized objects needs to be
		/// sent to clients.
		/// </summary>
		/// <param name="id">An unique id for a particular item such as id and username</param>
		/// <returns>String containing all personalized Objects</returns>
		public string GetPersonalizedItems(string id)
		{
			// This throws if no provider is set.
			return PersonalizationProvider.GetPersonalizedItems(id);
		}

		/// <summary>
		/// Registers the scripts & architecture necessary to personalize the client.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// A provider is required, because FindControl and RegisterClientScripts both call it.
			if(_storage == null)
			{
				throw new Exception("PersonalizationControl: You must define a PersonalizationProvider.");
			}

			// Find all of the personalized controls
			FindControl(this.Page);
				
			// The page itself is searched first. Its top-level controls are then searched one by
			// one, because FindControl does not recurse into a Page.
			foreach(Control ctl in this.Page.Controls)
			{
				FindControl(ctl);
			}

			base.OnPreRender(e);
		}

		/// <summary>
		/// Recursive Function to iterate all controls of the page to find the controls that it implements
		/// the IPersonalizable interface. When such a control is found, that client call back function 
		/// is registered along with the unique Id of the control.
		/// </summary>
		/// <param name="ctrl">The current control that the search is looking at</param>
		private void FindControl(Control ctrl)
		{
			try
			{
				// A control takes part only if it has a non-empty client callback. A null callback
				// throws, and the catch below swallows it.
				if(ctrl is IPersonalization && ((IPersonalization)ctrl).ClientSideOnPersonalizationCallBack.Length > 0)
				{
					string strCurrentItem = string.Empty;
					//Register all personalizable items

					// Hashtable key: the control's personalization unique id, or the control's string form for a page
					if (!(ctrl is Page))
						ht_UniqueId_Methods_2_Register.Add(WebControlUtilities.GetControlPersonalizationUniqueId(ctrl), ((IPersonalization)ctrl).ClientSideOnPersonalizationCallBack);
					else
						ht_UniqueId_Methods_2_Register.Add(ctrl.ToString(), ((IPersonalization)ctrl).ClientSideOnPersonalizationCallBack);

					// Hashtable value: A call back method stroed in string so to be evaluate & executed later
					// during the personalization of the page

					//After registering the controls that are personilzable, we need to load its values

					strCurrentItem = PersonalizationProvider.GetPersonalizedItems(ctrl);

					// Saved settings are applied only when the provider returns a non-empty
					// string. A null return is passed to LoadUserSettings.
					if(strCurrentItem != string.Empty)
					{
						((IPersonalization)ctrl).LoadUserSettings(strCurrentItem);
					}
				}
			}
			catch(Exception)
			{
			}

			//Recursion Implemented here
			if(!(ctrl is Page))
			{
				foreach(Control c in ctrl.Controls)
				{
					FindControl(c);
				}
			}

		}
		
		/// <summary>
		/// Renders the content to be personalized with javascript
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			// The scripts are written after the end tag, so they follow the control's markup.
			base.RenderEndTag(writer);
			RegisterClientScripts(writer);
		}

		/// <summary>
		/// Registers client scripts executed during RenderEndTag
		/// </summary>
		/// <param name="writer"></param>
		private void RegisterClientScripts(HtmlTextWriter writer)
		{
			//Load the client scripts required to preform all the functionalities
			writer.Write(PersonalizationProvider.ClientStorageScript);

			StringBuilder script = new StringBuilder();

			script.AppendLine("<script language=\"javascript\">");
			// The function name includes ClientID, so several instances on one page do not
			// collide.
			script.AppendLine("function createPersonalizationControl_" + this.ClientID + "(){");
			script.AppendLine("if(window.Brareza_WebControls_PersonalizationControl && personaDict){");
			script.AppendLine("window." + this.ClientID + " = new Brareza_WebControls_PersonalizationControl();\r\n");

			string personalizableItems = string.Empty;

			personalizableItems = "\r\n                            function Add2Dictionary()\r\n\t\t\t\t\t\t    {\r\n                         ";

			foreach(DictionaryEntry item in this.ht_UniqueId_Methods_2_Register)
			{
				if (!string.IsNullOrEmpty(item.Key.ToString()) && !string.IsNullOrEmpty(item.Value.ToString()))
				{
					string method = item.Value.ToString();
					method = method.Trim();
					// One pair of surrounding single quotes is stripped, along with every trailing
					// semicolon. For example, "'doIt;'" becomes "doIt", and after the next step
					// "doIt()".
					if (method.StartsWith("'") && method.EndsWith("'"))
					{
						method = method.TrimStart('\'');
						method = method.TrimEnd('\'');
					}

					// remove unwanted ;
					method = method.Trim();
					method = method.TrimEnd(';');
					method = method.Trim();
					
					if (!string.IsNullOrEmpty(method))
					{
						// Make a solid method ...
						if (!method.EndsWith(")") && !method.Contains("="))
							method += "()";

						// The key and the method are placed inside single-quoted JavaScript
						// strings, escaped for JavaScript.
						personalizableItems += string.Format("\n\t\t\t\t\t personaDict.Add('{0}', '{1}');", HttpUtility.JavaScriptStringEncode(item.Key.ToString()), HttpUtility.JavaScriptStringEncode(method));
					}
				}
			}

			personalizableItems += "}\r\n"
					   + "\t\t\t\t\tAdd2Dictionary();\r\n\t\t\t\t\t";

			script.Append(personalizableItems);
			script.AppendLine("}else{");
			// If the client class or personaDict is not loaded yet, the function tries again every
			// 100 ms until both exist.
			script.AppendLine("window.setTimeout('createPersonalizationControl_" + this.ClientID + "();', 100);");
			script.AppendLine("}}");
			script.AppendLine("createPersonalizationControl_" + this.ClientID + "();");
			script.AppendLine("</script>\r\n");

			writer.Write(script);
		}
		/// <summary>
		/// Return a combination of control id and naming contrainmer
		/// </summary>
		/// <param name="ctrl">A control</param>
		/// <returns>A control id + naming container combination</returns>
		public static string GetControlPersonalizationUniqueId(Control ctrl)
		{
			// A non-null control whose NamingContainer is null throws here.
			if (ctrl != null && ctrl.UniqueID != null)
				return ctrl.UniqueID + "_" + ctrl.NamingContainer.ToString();

			return string.Empty;
		}
	}
}
