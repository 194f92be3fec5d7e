/*
 * Wraps one tab of a tab strip control as a container. Its first child renders as the unselected
 * view and its second child as the selected view. Both are written out as spans, and only their
 * display styles decide which one is visible. The tab's ID, which must not be blank, and its
 * attribute table come from the Tab passed in. Attributes can be looked up by trimmed, lower-case
 * key, and they are also pushed into a client-side array named from the strip and tab IDs.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This class is DEPRECATED! Please use the tab containers available in Brareza.WebControls.
	/// </summary>
	[Obsolete("Please use the tab containers available in Brareza.WebControls.")]
	[ControlBuilder(typeof(TemplateControlBuilder))]	
	public class TabContainer : BaseContainer
	{
		private string leftSeparator;
		private string rightSeparator;
		private Hashtable attributes;

		#region Constructors/Initializers/Finalizers

		internal TabContainer(Tab tab, TabStripCtrl tabStripCtrl)
			: base(tabStripCtrl)
		{
			// A blank ID is rejected because it names the spans and the client array; calling Trim
			// on a null ID throws before this check is reached.
			if(tab.ID.Trim().Length == 0)
			{
				throw new ArgumentException("Tab ID attribute required", "tab");
			}

			ID = tab.ID;
			attributes = tab.GetAttributes();
		}		

		#endregion

		#region Public Methods/Properties

		/// <summary>
		/// Keys are trimmed and lowered with the invariant culture, so " Color " finds the entry
		/// stored under "color". A missing key returns null.
		/// </summary>
		public string Attributes(string key)
		{
			return (string)attributes[key.Trim().ToLower(CultureInfo.InvariantCulture)];
		}

		#endregion

		#region Public Properties

		public string LeftSeparator
		{
			get
			{
				return leftSeparator;
			}
			set
			{
				leftSeparator = value;
			}
		}

		public string RightSeparator
		{
			get
			{
				return rightSeparator;
			}
			set
			{
				rightSeparator = value;
			}
		}

		public bool Selected
		{
			get
			{
				// Compares IDs with the tab at SelectedTabIndex. An index of -1 means no tab is
				// selected, so every tab renders as unselected.
				return TabStrip.SelectedTabIndex != -1 && ((Tab)TabStrip.Tabs[TabStrip.SelectedTabIndex]).ID == ID;
			}
		}

		public string this[string key]
		{
			get
			{
				return Attributes(key);
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Both client levels receive the same markup.
		/// </summary>
		protected override void RenderDumbClient(HtmlTextWriter writer)
		{
			RenderSmartClient(writer);
		}

		protected override void RenderSmartClient(HtmlTextWriter writer)
		{
			// Clicking either span calls TabStripCtrl_SelectTab with the strip's ID and this tab's
			// ID.
			string onClick =
				string.Format("javascript:TabStripCtrl_SelectTab('{0}', '{1}')", TabStrip.ID, ID);
			string clientAttrArrayName = ClientAttributeArrayName;

			// unselected tab markup
			writer.WriteBeginTag("span");
			writer.WriteAttribute("id", ID + "_unselected");
			writer.WriteAttribute("leftseparator", LeftSeparator);
			writer.WriteAttribute("rightseparator", RightSeparator);
			writer.WriteAttribute("onclick", onClick);
			writer.WriteAttribute("attributes", clientAttrArrayName);
			// The style attribute is written by hand so that WriteStyleAttribute can supply its
			// value. Of the two spans, only one gets display:inline.
			writer.Write(' ');
			writer.Write("style");
			writer.Write("=\"");
			writer.WriteStyleAttribute("display", !Selected ? "inline" : "none");
			writer.Write('"');
			writer.Write('>');
			Controls[0].RenderControl(writer);
			writer.WriteEndTag("span");

			// selected tab markup
			writer.WriteBeginTag("span");
			writer.WriteAttribute("id", ID + "_selected");
			writer.WriteAttribute("leftseparator", LeftSeparator);
			writer.WriteAttribute("rightseparator", RightSeparator);
			writer.WriteAttribute("onclick", onClick);
			writer.WriteAttribute("attributes", clientAttrArrayName);
			writer.Write(' ');
			writer.Write("style");
			writer.Write("=\"");
			writer.WriteStyleAttribute("display", Selected ? "inline" : "none");
			writer.Write('"');
			writer.Write('>');
			Controls[1].RenderControl(writer);
			writer.WriteEndTag("span");

			// tab attributes markup
			foreach (string key in attributes.Keys)
			{
				// Each attribute adds two array entries, the key and then the value, so the client
				// array alternates; for example, {color: red} yields "color", "red".
				Page.ClientScript.RegisterArrayDeclaration(clientAttrArrayName, "\"" + key + "\"");
				Page.ClientScript.RegisterArrayDeclaration(clientAttrArrayName, "\"" + (string)attributes[key] + "\"");
			}
		}

		#endregion

		#region Private Methods/Properties

		private string ClientAttributeArrayName
		{
			get
			{
				// For example, strip "ts1" and tab "a-b" give "_ts1_a_b_attr".
				return EscapeInvalidChars("_" + TabStrip.ID + "_" + ID + "_attr");
			}
		}

		/// <summary>
		/// Replaces every character outside ASCII letters and digits with an underscore, so the
		/// result can serve as a script variable name.
		/// </summary>
		private string EscapeInvalidChars(string str)
		{
			Regex invalidChars =
				new Regex(@"[^a-zA-Z0-9]", RegexOptions.ECMAScript);

			return invalidChars.Replace(str, "_");
		}

		#endregion
	}
}
