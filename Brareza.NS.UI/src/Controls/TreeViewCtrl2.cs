/*
 * Tree view control that wraps one UltraWebTree child, created in the constructor and reached
 * through TreeCtrl; its appearance properties pass straight through to that child. At render time,
 * the inherited Xml is transformed with an XSL stylesheet taken from resources, and the result is
 * loaded into the tree before normal rendering. IncludePath is kept in view state and, at
 * pre-render, redirects where the tree's client script is loaded from.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Xml;
using System.Xml.Xsl;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Infragistics.WebUI.UltraWebNavigator;
using Brareza.NS.Exceptions;
using System.Reflection;
using System.Resources;


namespace Brareza.NS.UI.Controls
{
	[GuidAttribute("6b96db8b-85ff-4885-a7a2-bb40981bb42b")]
	public class TreeViewCtrl2 : BaseTreeViewCtrl
	{
		public TreeViewCtrl2()
		{
			UltraWebTree tree = new UltraWebTree();

			// This must be the first child, because TreeCtrl and Render both cast Controls[0] to
			// the tree.
			base.Controls.Add(tree);
			// An empty path leaves the tree's script filename untouched in OnPreRender.
			includePath = "";
		}

		#region Publics

		[TreeViewCtrlCategoryAttribute("Appearance"), 
		Description("The CSS class name that is used to render nodes in the tree.")] 
		public string DefaultCssClass
		{
			get { return TreeCtrl.CssClass; }
			set { TreeCtrl.CssClass = value; }
		}

		[TreeViewCtrlCategoryAttribute("Appearance"), 
		Description("The CSS class name that is used to a node in the tree when the mouse cursor is over it.")] 
		public string HoverCssClass
		{
			get { return TreeCtrl.HoverClass; }
			set { TreeCtrl.HoverClass = value; }
		}

		[TreeViewCtrlCategoryAttribute("Behavior"), 
		Description("The URL to the directory where the client side script file(s) are stored")] 
		public string IncludePath
		{
			get { return includePath; }
			// The value is trimmed and passed through AppendSeparator before it is stored; a null
			// value makes Trim throw.
			set { includePath = AppendSeparator(value.Trim()); }
		}

		[TreeViewCtrlCategoryAttribute("Appearance"), 
		Description("The URL that images the tree view uses internally are downloaded from")] 
		public override string ImagePath
		{
			get { return TreeCtrl.ImageDirectory; }
			set { TreeCtrl.ImageDirectory = value; }
		}
		/// <summary>
		/// CSS Classname for selected items
		/// </summary>
		[TreeViewCtrlCategoryAttribute("Appearance"), 
		 Description("The CSS class name that is used to render selected nodes in the tree.")] 
		public string SelectedCssClass
		{
			get { return TreeCtrl.HiliteClass; }
			set { TreeCtrl.HiliteClass = value; }
		}
		#endregion

		#region Protected Members
		protected UltraWebTree TreeCtrl
		{
			get
			{
				return (UltraWebTree) Controls[0];
			}
		}
		#endregion

		#region Protected Methods

		protected override void OnPreRender(EventArgs e)
		{
			// With IncludePath "scripts/" and a script filename "js/tree.js", GetFileName keeps
			// "tree.js" and Combine gives "scripts/tree.js".
			if(this.IncludePath.Trim().Length > 0) 
				TreeCtrl.JavaScriptFilename = Path.Combine(IncludePath, Path.GetFileName(TreeCtrl.JavaScriptFilename));

			base.OnPreRender(e);
		}

		/// <summary>
		/// Overridden. Perform a Xml->Html transform to populate the tree.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			XmlTextReader xmlReader = null;
			StringReader src = null;

			try 
			{
				System.Reflection.MethodBase mb = MethodBase.GetCurrentMethod();
				Type ctype = mb.ReflectedType;
				// The stylesheet text comes from the resource manager, which is created on first
				// use.
				string s = (string)ResMgr.GetString("TransformXsl_nonlocalized");
				XmlDocument xslDoc = new XmlDocument();
				xslDoc.LoadXml(s);
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external references in the Xml are not fetched while it loads.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(Xml);
				XslTransform xslt = new XslTransform();
				xslt.Load(xslDoc);
				StringBuilder sbRet = new StringBuilder();
				StringWriter sw = new StringWriter(sbRet);
				XsltArgumentList xslArg = new XsltArgumentList();
				// GetLeftPart(UriPartial.Path) keeps the scheme, host and path of the request and
				// drops the query string.
				xslArg.AddParam("basePath", "", Brareza.Common.UIUtilities.BasePath(Page.Request.Url.GetLeftPart(UriPartial.Path)));
				xslArg.AddParam("target", "", Target);
				xslArg.AddParam("defaultPage", "", DefaultPage);

				// The output goes into sbRet and is then read back as XML by the tree.
				xslt.Transform(xmlDoc, xslArg, sw);
				sw.Flush();
				src = new StringReader(sbRet.ToString());
				xmlReader = new XmlTextReader(src);

				// assume that we have exactly 1 child control (the webtree object)
				((UltraWebTree)Controls[0]).ReadXmlText(xmlReader, true, true);
				((UltraWebTree)Controls[0]).DataBind();
			} 
			catch (Exception ex) 
			{
				// Any failure while building the tree surfaces as a single BrireRenException, with the
				// cause kept as the inner exception.
				throw new BrireRenException("Error transforming tree Xml", ex);
			}
			finally
			{
				// The readers are closed whether or not loading succeeded.
				if (xmlReader != null)
					xmlReader.Close();
				if (src != null)
					src.Close();
			}
			// The tree is populated before it renders, and a transform failure throws before
			// anything is written.
			base.Render(writer);
		}

		protected override object SaveViewState()
		{
			// Slot 0 holds the base state and slot 1 holds includePath; LoadViewState reads them
			// back in the same order.
			object [] state = new object [2];
			state[0] = base.SaveViewState();
			state[1] = this.includePath;
			return state;
		}

		protected override void LoadViewState(object savedState)
		{
			// This assumes the two-element array produced by SaveViewState.
			object [] states = (object []) savedState;
			base.LoadViewState(states[0]);
			this.includePath = (string)states[1];
		}
		#endregion

		#region Private Members
		private string includePath;
		#endregion

		#region Utilities and Resource manager Topper
		/// <summary>
		/// Excluded from serialization, so after deserialization the ResMgr getter creates the
		/// manager again.
		/// </summary>
		[NonSerialized]
		private Brareza.NS.Utilities.BrarezaResourceManager  m_resMgr;
		private Brareza.NS.Utilities.BrarezaResourceManager  ResMgr 
		{
			get 
			{
				// The lock keeps concurrent callers on this instance from each creating a manager.
				lock (this)
				{
					if (m_resMgr == null)
						m_resMgr =  (Brareza.NS.Utilities.BrarezaResourceManager)Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager();
				}
				return m_resMgr;
			}
		}		
		#endregion
	}
}
