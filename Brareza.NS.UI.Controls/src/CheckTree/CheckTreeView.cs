using System;
using System.IO;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.Web.UI.WebControls;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;

namespace Brareza.NS.UI.Controls.CheckTree
{
	/// <summary>
	/// Tree view with checkboxes that can render as a checkbox list for down-level browsers.
	/// </summary>
	[ToolboxBitmap(typeof(CheckTreeView))]
	[System.Web.UI.ToolboxData("<{0}:CheckTreeView runat=server></{0}:CheckTreeView>")]
	public class CheckTreeView : Microsoft.Web.UI.WebControls.TreeView, INamingContainer 
	{
		private string m_strBehaviourPath = "/webctrl_client/1_0/";
		private CheckTreeRendering m_rendering = CheckTreeRendering.CheckTree;
		private bool m_bShowCheckboxes = false;
		private CheckBoxListEx m_cbList = new CheckBoxListEx();

		public string BehaviourPath
		{
			get
			{
				return m_strBehaviourPath;
			}	
			set
			{
				m_strBehaviourPath = value;
			}
		}

		public CheckTreeRendering RenderMechanism
		{
			get
			{
				return m_rendering;
			}
			set
			{
				m_rendering = value;
			}
		}

		public bool ShowCheckBoxes
		{
			get
			{
				return m_bShowCheckboxes;
			}
			set
			{
				m_bShowCheckboxes = value;
				EnforceChecboxState(Nodes, value);
			}
		}

		/// <summary>
		/// Appends a traling slah / or \ depending on what is in the string if it is not already present
		/// </summary>
		/// <param name="strPath">The string to be suffixed</param>
		/// <returns>The string with added suffix</returns>
		private string AppendTrailingSlash(string strPath)
		{
			string strRetVal = String.Empty;
			if (strPath.IndexOf("/") != -1)
			{
				if (!(strPath[strPath.Length -1].Equals('/')))
					strRetVal = strPath + "/";
			}
			else if (strPath.IndexOf(@"\") != -1)
			{
				if (!strPath[strPath.Length-1].Equals('\\'))
					strRetVal = strPath + @"\";
			}
			else
				strRetVal = strPath + "/";
			return strRetVal;
		}

		/// <summary>
		/// Recursivly enforces the given checkbox state on all nodes no matter if the tree has changed or not
		/// </summary>
		/// <param name="collNodes"></param>
		/// <param name="Checkbox"></param>
		private void EnforceChecboxState(TreeNodeCollection collNodes, bool Checkbox)
		{
			foreach (TreeNode node in collNodes)
			{
				node.CheckBox = Checkbox;
				EnforceChecboxState(node.Nodes, Checkbox);
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			StringWriter sw = new StringWriter();
			HtmlTextWriter tr = new HtmlTextWriter(sw);
			base.Render(tr);

			string strTemp = sw.ToString();

			// Should always be a link to the implementation path
			int iIndex = strTemp.IndexOf("IMPLEMENTATION");
			if (iIndex != -1)
			{
				iIndex = strTemp.IndexOf("\"", iIndex);
				int iPreIndex = strTemp.IndexOf("\"", iIndex + 1);
				string strReplace = strTemp.Substring(iIndex, iPreIndex-iIndex+1);
				strTemp = strTemp.Replace(strReplace, "\"" + BehaviourPath + "checktreeview.htc\"");
				output.Write(strTemp);
				return;
			}
			else
			{
				switch (RenderMechanism)
				{
					case CheckTreeRendering.CheckboxList:
						// Add the checkbox based rendering
						this.RenderBeginTag(output);
						m_cbList.RenderControl(output);
						this.RenderEndTag(output);
						break;
					case CheckTreeRendering.CheckTree:
						// Just spit it out
						output.Write(strTemp);
						break;
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			InitTreeControl();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InitTreeControl();
		}

		private void InitTreeControl()
		{
			// Enforce the state of the checkboxes if we are using treeview based rendering
			EnforceChecboxState(Nodes, ShowCheckBoxes);

			// Only do this for compatibility rendering
			if (!(IsUpLevelBrowser) && ((int)RenderMechanism == (int)CheckTreeRendering.CheckboxList) && !Page.IsPostBack)
			{
				// Create the check box list and place it in the render list as a child of this control
				m_cbList.ID = this.ID + "_CBList";
				m_cbList.FillCheckBoxList(this);
			}
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);

			// Is this the compatibility rendering? 
			if (!(IsUpLevelBrowser) && ((int)RenderMechanism == (int)CheckTreeRendering.CheckboxList))
			{
				// Get the state from the request
				m_cbList.ID = this.ID + "_CBList";
				m_cbList.FillCheckBoxList(this);
				m_cbList.LoadFromRequest(Page.Request);

				// Apply the state of the check box list to the nodes of the tree
				m_cbList.ApplyCheckStatesToNodes(Nodes, null);
			}

		}
	}
}
