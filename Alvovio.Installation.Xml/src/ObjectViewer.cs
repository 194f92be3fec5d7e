/*
 * A window that shows the public state of the objects passed to its constructor as a tree, filling
 * in child nodes by reflection when asked. Each node's Tag holds the value it displays, and
 * LoadObjectNode turns that value into child nodes for its enumerated items, public instance
 * properties and public instance fields. Loading runs when the form is shown and on Refresh,
 * rebuilding the whole tree on the UI thread. Search marks matching node texts yellow below a
 * scope node and keeps them in a list, and the navigation buttons move an index through that list
 * while SelectNode swaps highlight colours.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System;
namespace Alvovio.Installation.Xml
{
	public partial class ObjectViewer : Form
	{
		private object[] _objs;
		/// <summary>
		/// Matches from the last search, in the order the tree walk found them.
		/// </summary>
		private List<TreeNode> _searchresults = new List<TreeNode>();
		/// <summary>
		/// Node currently painted with the selection colours by SelectNode, so its colours can be
		/// restored when another node is selected.
		/// </summary>
		private TreeNode _current;
		/// <summary>
		/// Node the last search ran under; its text is reused in the status label.
		/// </summary>
		private TreeNode _searched;
		/// <summary>
		/// Index into _searchresults of the match being viewed; -1 right after a search means none
		/// yet, so the first Next shows match 0.
		/// </summary>
		private int _currentViewIndex = -1;
		/// <summary>
		/// Used only as a visited set for deep loads; the values are always null, and keys compare
		/// by Equals and GetHashCode.
		/// </summary>
		private Dictionary<object,object> _objectrefs = new Dictionary<object,object>();

		public ObjectViewer(params object[] objects)
		{
			this.InitializeComponent();
			this._objs = objects;
			// Placeholder shown until LoadObjects replaces the tree once the form is shown.
			this.treeView1.Nodes.Add("Loading Object tree.  Please wait...");
			// Every selection change goes through SelectNode so the highlight colours follow the
			// selection.
			this.treeView1.AfterSelect += this.treeView1_AfterSelect;
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.SelectNode(this.treeView1.SelectedNode);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Returning true from a handled shortcut keeps the key from also reaching the focused
			// control.
			if (keyData == (Keys.C | Keys.Control) && 
			    this.treeView1.SelectedNode != null)
			{
				Clipboard.SetText(this.treeView1.SelectedNode.Text,
				                  TextDataFormat.Text);	
				
				return true;
			}
			if (keyData == (Keys.A | Keys.Control) && 
			    this.treeView1.SelectedNode != null)
			{
				this.LoadDeepObjectNode(this.treeView1.SelectedNode);
				this.treeView1.SelectedNode.Expand();
				return true;
			}
			// Enter starts a search only when there is text to look for.
			if (keyData == Keys.Return && !string.IsNullOrEmpty(this.textBoxSearchText.Text))
			{
				this.buttonSearch_Click(this, EventArgs.Empty);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void LoadObjects()
		{
			// The worker thread only posts back: all tree work runs inside Invoke, because
			// controls must be touched on the thread that created them.
			Thread t = new Thread(
				new ThreadStart(
				delegate{
					// Invoke needs a window handle, so nothing is posted if the form has not been
					// created.
					if (this.Created)
					{
						this.Invoke(new MethodInvoker(
							delegate{
								this.Enabled = false;
								this.treeView1.Nodes.Clear();
								foreach (object obj in this._objs)
						        {
						        	if (obj != null)
						        	{
						        		// Roots are labelled by type name only, loaded one level
						        		// deep and expanded.
						        		TreeNode node = new TreeNode(obj.GetType().Name);
							        	node.Tag = obj;
							        	this.LoadObjectNode(node);
							        	node.Expand();
							        	this.treeView1.Nodes.Add(node);
						        	}
						        }
						        // The old matches belong to the discarded tree, so they are
						        // dropped and the navigation buttons disabled.
						        this._searchresults.Clear();
						        this.RefreshSearchNavigation();
						        this.Enabled = true;
							}
						)
						);
					}
				}	            
				)
			);
			t.Start();
		}

		private void LoadDeepObjectNode(TreeNode node)
		{
			// The visited set is reset for each deep load, so objects met in an earlier deep load
			// are loaded again.
			this._objectrefs.Clear();
			this.RecursiveLoadObjectNode(node);
		}

		private void RecursiveLoadObjectNode(TreeNode node)
		{
			object obj = node.Tag;
			// Null values and objects already visited are skipped, which stops endless recursion
			// on cycles such as a child that refers back to its parent.
			if (obj != null && !this._objectrefs.ContainsKey(obj))
			{
				this._objectrefs.Add(obj, null);
				// A node that already has children is not loaded again, so its children are not
				// duplicated.
				if (node.Nodes.Count == 0) this.LoadObjectNode(node);
		        foreach (TreeNode childnode in node.Nodes)
		        {
		        	// Only children without children of their own are descended into.
		        	if (childnode.Nodes.Count == 0)
		        	{
		        		this.RecursiveLoadObjectNode(childnode);
					}
				}
			}
		}
		
		private void LoadObjectNode(TreeNode node)
        {
			object obj = node.Tag;
            if (obj != null)
            {
            	// Children are added in this order: enumerated items, then properties, then
            	// fields.
            	this.AddChildCollectionNodes(obj, ref node);
                // add all public properties to the node
            	PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                this.AddChildPropertyNodes(properties, obj, ref node);
                // add all field values
                FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                this.AddChildFieldNodes(fields, obj, ref node);
            }
        }
		
		private void AddChildCollectionNodes(object obj, ref TreeNode node)
		{
			// Strings are excluded so a string value is not split into one node per character.
			if (obj != null 
			    && obj.GetType().GetInterface("System.Collections.IEnumerable", false) != null
			    && !(obj is string))
			{
			    // Enumerating runs the collection's own enumerator, so a lazily built sequence
			    // executes its code here.
			    foreach (object child in ((System.Collections.IEnumerable)obj))
			    {
			    	string nodetext = string.Empty;
			    	if (child == null)
			    	{
			    		nodetext = "[null]";
			    	}
			    	else
			    	{
			    		nodetext = "(" + child.GetType().Name + "): " + child.ToString();
			    	}
			    	TreeNode childnode = new TreeNode(nodetext);
			    	childnode.Tag = child;
			    	node.Nodes.Add(childnode);
			    }
			}
		}
		
		private void AddChildFieldNodes(FieldInfo[] fields, object obj, ref TreeNode node)
		{
			foreach (FieldInfo field in fields)
            {
				object value = null;
				// A field that cannot be read is shown as [null].
				try
				{
					value = field.GetValue(obj);
				}
				catch
				{
				}
				this.AddChildMemberNode(field, field.FieldType, value, ref node);
            }
		}
		
		private void AddChildPropertyNodes(PropertyInfo[] properties, object obj, ref TreeNode node)
		{
            foreach (PropertyInfo prop in properties)
            {
                // Indexers need arguments, so they are skipped.
                if (prop.GetIndexParameters().Length == 0)
                {
                    object value = null;
                    try
            		{
                    	value = prop.GetValue(obj, null);
            		}
            		catch{}
                    this.AddChildMemberNode(prop, prop.PropertyType, value, ref node);
                }
            }
		}
		
		private void AddChildMemberNode(MemberInfo member, Type objtype, object value, ref TreeNode node)
		{
			// Text has the form "Name (Type): value"; for example an Int32 property Count holding
			// 3 becomes "Count (Int32): 3".
			System.Text.StringBuilder nodetext = new System.Text.StringBuilder(member.Name + " (" + objtype.Name + "): ");
			if (value == null)
			{
				nodetext.Append("[null]");
			}
			else if (value is string)
			{
				nodetext.Append("\"" + value + "\"");
			}
			else if (value is System.Collections.IEnumerable)
			{
				// Counting walks the whole sequence.
				int count = 0;
				foreach (object x in value as System.Collections.IEnumerable)
				{
					count++;
				}
				nodetext.Append("[collection; count: " + count + "]");
			}
			else if (value.GetType().IsValueType)
			{
				nodetext.Append(value);
			}
			else
			{
				nodetext.Append("[" + value + "]");
			}
			TreeNode childnode = new TreeNode(nodetext.ToString());
			// The value is kept in Tag so the node can be expanded later.
			childnode.Tag = value;
			node.Nodes.Add(childnode);
		}

		void buttonRefresh_Click(object sender, EventArgs e)
		{
			this.LoadObjects();
		}

		void PlViewer_Shown(object sender, EventArgs e)
		{
			this.LoadObjects();
		}

		void buttonSearch_Click(object sender, EventArgs e)
		{
			if (this.treeView1.Nodes.Count == 0)
			{
				return;
			}
			// The form is disabled while the search walks the tree.
			this.Enabled = false;
			if (this.treeView1.SelectedNode == null)
			{
				this._searched = this.treeView1.Nodes[0];
			}
			else
			{
				this._searched = this.treeView1.SelectedNode;
			}
			this._searchresults.Clear();
			this.RefreshSearchNavigation();
			// Highlights are reset only below the first root node.
			this.ClearHighlightedText(this.treeView1.Nodes[0]);
			this.SearchForText(this.textBoxSearchText.Text, this._searched);
			// Selecting the scope node raises AfterSelect, which paints it through SelectNode.
			this.treeView1.SelectedNode = this._searched;
			this._currentViewIndex = -1;
			this.RefreshSearchNavigation();
			string text = this._searched.Text;
			// Long texts are cut: a 45-character text shows its first 30 characters followed by
			// "...".
			if (this._searched.Text.Length >= 30)
			{
				text = this._searched.Text.Substring(0, 30) + "...";
			}
			// Replaces the "Viewing match 0 of N" label just set by RefreshSearchNavigation with
			// the match count.
			this.labelCurrentSearch.Text = string.Format("Search node '{0}': Found {1} matching items", text, this._searchresults.Count);
			this.Enabled = true;
		}

		/// <summary>
		/// Compares case-insensitively and tests only the descendants of node, never node itself;
		/// only nodes already loaded are searched.
		/// </summary>
		public void SearchForText(string text, TreeNode node)
		{
			foreach (TreeNode childnode in node.Nodes)
			{
				if (childnode.Text.ToLower().Contains(text.ToLower()))
				{
					childnode.BackColor = Color.Yellow;
					this._searchresults.Add(childnode);
				}
				// With the box unchecked only direct children of the scope node are tested.
				if (this.checkBoxRecursiveSearch.Checked)
				{
					this.SearchForText(text, childnode);
				}
			}
		}

		/// <summary>
		/// Resets descendants painted yellow or with the HighlightText colour; node itself is left
		/// as it is.
		/// </summary>
		public void ClearHighlightedText(TreeNode node)
		{
			foreach (TreeNode childnode in node.Nodes)
			{
				if (childnode.BackColor == Color.Yellow || 
				    childnode.BackColor == SystemColors.HighlightText)
				{
					childnode.BackColor = SystemColors.Window;
					childnode.ForeColor = SystemColors.WindowText;
				}
				this.ClearHighlightedText(childnode);
			}
		}

		void buttonNext_Click(object sender, EventArgs e)
		{
			// Stops at the last match rather than wrapping around.
			if (this._searchresults.Count > 0 && 
			    this._currentViewIndex < this._searchresults.Count - 1)
			{
				this._currentViewIndex++;
				this.SelectNode(this._searchresults[this._currentViewIndex]);
				this.RefreshSearchNavigation();
			}
		}

		void buttonPrev_Click(object sender, EventArgs e)
		{
			// Stops at the first match rather than wrapping around.
			if (this._searchresults.Count > 0 && this._currentViewIndex > 0)
			{
				this._currentViewIndex--;
				this.SelectNode(this._searchresults[this._currentViewIndex]);
				this.RefreshSearchNavigation();
			}
		}

		public void SelectNode(TreeNode node)
		{
			// The previously current node goes back to yellow if it is a search match, otherwise
			// to the plain window colours.
			if (this._current != null)
			{
				this._current.BackColor = SystemColors.Window;
				this._current.ForeColor = SystemColors.WindowText;
				foreach (TreeNode matchnode in this._searchresults)
				{
					if (matchnode == this._current)
					{
						this._current.BackColor = Color.Yellow;
						this._current.ForeColor = SystemColors.WindowText;
						break;
					}
				}
			}
			this._current = node;
			this._current.BackColor = SystemColors.Highlight;
			this._current.ForeColor = SystemColors.HighlightText;
			this.treeView1.SelectedNode = this._current;
		}

		public void RefreshSearchNavigation()
		{
			// Example: with 3 matches and index 0 the label reads "match 1 of 3", Prev and Start
			// are disabled and Next and End stay enabled.
			bool hassearchresults = this._searchresults.Count > 0;
			this.buttonPrev.Enabled = hassearchresults;
			this.buttonNext.Enabled = hassearchresults;
			this.buttonStart.Enabled = hassearchresults;
			this.buttonEnd.Enabled = hassearchresults;
			this.labelCurrentSearch.Text = string.Empty;
			if (hassearchresults)
			{
				string text = this._searched.Text;
				if (this._searched.Text.Length >= 30)
				{
					text = this._searched.Text.Substring(0, 30) + "...";
				}
				this.labelCurrentSearch.Text = string.Format("Search node '{0}': Viewing match {1} of {2}", text, 
				                                             this._currentViewIndex + 1,this._searchresults.Count);
				if (this._currentViewIndex <= 0)
				{
					this.buttonPrev.Enabled = false;
					this.buttonStart.Enabled = false;
				}
				if (this._currentViewIndex >= this._searchresults.Count - 1)
				{
					this.buttonNext.Enabled = false;
					this.buttonEnd.Enabled = false;
				}
			}
		}

		void buttonStart_Click(object sender, EventArgs e)
		{
			if (this._searchresults.Count > 0)
			{
				this._currentViewIndex = 0;
				this.SelectNode(this._searchresults[this._currentViewIndex]);
				this.RefreshSearchNavigation();
			}
		}

		void buttonEnd_Click(object sender, EventArgs e)
		{
			if (this._searchresults.Count > 0)
			{
				this._currentViewIndex = this._searchresults.Count - 1;
				this.SelectNode(this._searchresults[this._currentViewIndex]);
				this.RefreshSearchNavigation();
			}
		}

		void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Only a node with no children is loaded, so double-clicking again does not add
			// duplicates.
			if (e.Button == System.Windows.Forms.MouseButtons.Left &&
			    e.Node.Nodes.Count == 0)
			{
				this.LoadObjectNode(e.Node);
				e.Node.Expand();
			}
		}

		void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// The node under the mouse is selected first so the menu items act on it.
				this.treeView1.SelectedNode = e.Node;
				this.contextMenuNodeClick.Show(this.treeView1, new Point(e.X, e.Y));
			}
		}

		void toolStripCopyText_Click(object sender, EventArgs e)
		{
			if (this.treeView1.SelectedNode != null)
			{
				Clipboard.SetText(this.treeView1.SelectedNode.Text,
				                  TextDataFormat.Text);
			}
		}

		void toolStripLoadChildNodes_Click(object sender, EventArgs e)
		{
			// Same guard as the double-click: a node that already has children is not loaded
			// again.
			if (this.treeView1.SelectedNode != null && 
			    this.treeView1.SelectedNode.Nodes.Count == 0)
			{
				this.LoadObjectNode(this.treeView1.SelectedNode);
				this.treeView1.SelectedNode.Expand();
			}
		}

		void toolStripLoadAllChildNodes_Click(object sender, EventArgs e)
		{
			if (this.treeView1.SelectedNode != null)
			{
				// Same deep load as the Ctrl+A shortcut.
				this.LoadDeepObjectNode(this.treeView1.SelectedNode);
				this.treeView1.SelectedNode.Expand();
			}
		}
	}
}
