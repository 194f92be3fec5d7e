using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Web.UI.WebControls;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;
using System.Web;

 
namespace Brareza.NS.UI.Controls.CheckTree
{
	/// <summary>
	/// This is a control used by CheckTreeView rendering mechanism to off-set the TreeView.
	/// </summary>
	internal class CheckBoxListEx : WebControl, INamingContainer
	{
		private Table m_Table = new Table();

		internal CheckBoxListEx()
		{
			// Create the table and define a default id (this will be replaced later)
			m_Table.ID = "Table";
			Controls.Add(m_Table);
		}
	
		/// <summary>
		/// Makes the check box list represent the given tree control
		/// </summary>
		/// <param name="ParentTree">The tree that the list will represent</param>
		internal void FillCheckBoxList(CheckTreeView ParentTree)
		{
			// Remove all children
			Controls.Clear();

			// Create new table instance
			m_Table = new Table();

			// Set the default id 
			m_Table.ID = "Table";

			// Add the table to the collection
			Controls.Add(m_Table);

			// Recusively fill all nodes
			FillNodes(ParentTree.Nodes, m_Table, ParentTree);
		}

		/// <summary>
		/// Loads the state of all checkboxes, gets called for each control instance
		/// </summary>
		/// <param name="Request"></param>
		internal void LoadFromRequest(HttpRequest Request)
		{
			// For each row loaded into the table
			foreach (TableRow row in m_Table.Rows)
			{
				// Find the checkbox control inside that we need to get info from
				CheckBoxEx cbEx = (CheckBoxEx) row.Cells[0].Controls[0];

				// Let it load its content from the request
				cbEx.LoadFromRequest(Request);
			}
		}

		/// <summary>
		/// Enumerates all nodes in the given tree and sets the state of all of them depending on what state they have in the table
		/// </summary>
		internal void ApplyCheckStatesToNodes(TreeNodeCollection collNodes, System.Collections.IEnumerator iEnum)
		{
			// If we don't have an iterator, create one now
			if (iEnum == null)
			{
				iEnum = m_Table.Rows.GetEnumerator();
			}

			// For all nodes in the tree
			foreach (TreeNode node in collNodes)
			{
				// If the node has no children, it needs its state taken care of
				if (node.Nodes.Count == 0)
				{
					// We should have enough rows to represent the tree
					if (!iEnum.MoveNext())
					{
						// We don't, this should never happen, unless the TreeView or the CheckBoxList is lying to us
						return;
					}

					TableRow curRow = (TableRow) iEnum.Current;

					// Get the checkbox
					CheckBoxEx cbEx = (CheckBoxEx) curRow.Cells[0].Controls[0];

					// Apply its value to the node
					node.Checked = cbEx.Checked;
				}
				else
				{
					// This node has children we need to inspect
					ApplyCheckStatesToNodes(node.Nodes, iEnum);
				}
			}
		}

		/// <summary>
		/// Recusively fills the table with the leaves of the given nodes
		/// </summary>
		private void FillNodes(TreeNodeCollection collSource, Table tblDest, CheckTreeView ParentTree)
		{
			// Parse the source control
			foreach (TreeNode node in collSource)
			{
				// We should only add nodes which have no children i.e. the leaves on the tree.
				if (node.Nodes.Count == 0)
				{
					// Get a new CheckBoxEx control for this node
					CheckBoxEx chkBox = CheckBoxFromNode(node, ParentTree);

					// Define the id for the checkbox
					int iRow = m_Table.Rows.Count;
					chkBox.ID = this.ID + "_CB" + iRow.ToString();

					// Insert it into the table
					InsertIntoTable(m_Table, chkBox);
				}
				else
				{
					// This node has children, handle them
					FillNodes(node.Nodes, tblDest, ParentTree);
				}
			}
		}

		/// <summary>
		/// Creates a CheckBoxEx instance represeting the given node
		/// </summary>
		/// <param name="node"> Node to be represented</param>
		private CheckBoxEx CheckBoxFromNode(TreeNode node, CheckTreeView ParentTree)
		{
			// Create a checkbox control
			CheckBoxEx	chkBox = new CheckBoxEx();

			// Set its text to the nodes caption
			chkBox.Text = node.Text;

			// Set its ID to the nodes ID
			chkBox.ID = node.ID;

			// Set the image of the checkbox
			if (node.ImageUrl == String.Empty)
			{
				// No boxspecific image, set the parents default image url
				chkBox.ImageUrl = ParentTree.ImageUrl;
			}
			else
			{
				// Use this node's specific image
				chkBox.ImageUrl = node.ImageUrl;
			}

			// Define if we are supposed to display a checkbox
			chkBox.ShowCheckBox = ParentTree.ShowCheckBoxes;

			// Define its data value
			chkBox.ItemData = node.NodeData;

			// Define its target url
			chkBox.NavigateUrl = node.NavigateUrl;

			// Define the target
			chkBox.Target = ParentTree.Target;

			return chkBox;
		}

		/// <summary>
		/// Inserts a checkbox into the given table as a new row
		/// </summary>
		/// <param name="table">The table to insert the checkbox into</param>
		/// <param name="cb">The checkbox to add</param>
		private void InsertIntoTable(Table table, CheckBoxEx cb)
		{
			// Create a new row 
			TableRow	row = new TableRow();
			table.Rows.Add(row);

			// Create a new cell
			TableCell	cell = new TableCell();
			cell.VerticalAlign = VerticalAlign.Middle;
			cell.Controls.Add(cb);
			row.Cells.Add(cell);
		}
	}
}
