using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.TaskManagement.Common.Security;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.UI.Controls
{
	[Guid("2a1c6017-1fdf-4187-9463-2c4bc545e5a2")]
	public class CreateNewTaskControl :SimpleVerticalSplitter
	{
		public bool ShowSearch
		{
			get;set;
		}
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(CreateNewTaskControl));
		private readonly Panel _lp = new Panel();
		private readonly HtmlGenericControl _divSearch = new HtmlGenericControl("div");
		private readonly HtmlGenericControl _divTree = new HtmlGenericControl("div");
		private readonly TextBox _txtSearch = new TextBox();
		private readonly BrarezaItemTree _tree = new BrarezaItemTree();
		private readonly Panel _rp = new Panel();
		private readonly Panel _rps = new Panel();
		private readonly CreateNewTaskEditControl _taskEditControl = new CreateNewTaskEditControl();
		private readonly string _sSearchText;
		private readonly PageInstanceCache _cache = new PageInstanceCache();

		public CreateNewTaskEditControl TaskEditControl
		{
			get
			{
				EnsureChildControls();
				return _taskEditControl;
			}
		}

		public NSClassGuid ClassFilter
		{
			get { return _tree.BaseClassGuid; }
			set { _tree.BaseClassGuid = value; }
		}

		public NSInterfaceGuid IncludeInterfaceGuid
		{
			get { return _tree.IncludeInterfaceGuid; }
			set { _tree.IncludeInterfaceGuid = value; }
		}

		public NSInterfaceGuid ExcludeInterfaceGuid
		{
			get { return _tree.ExcludeInterfaceGuid; }
			set { _tree.ExcludeInterfaceGuid = value; }
		}

		public NSItemGuid RootFolderGuid
		{
			get { return _tree.RootFolderGuid; }
			set { _tree.RootFolderGuid = value; }
		}

		protected NSItemGuid CachedCreateNewItemFolder
		{
			get
			{
				EnsureChildControls();
				NSItemGuid value = NSItemGuid.EmptyItem;
				if (_cache.Cache.ContainsKey("m_createNewItemFolder"))
				{
					value = (NSItemGuid)_cache.Cache["m_createNewItemFolder"];
				}
				return value;
			}

			set
			{
				EnsureChildControls();
				_cache.Cache["m_createNewItemFolder"] = value;
			}
		}

		public NSItemGuid CreateNewItemFolder
		{
			// The edit control's folder wins; the cached value is used only if TaskEditControl
			// returns null.
			get
			{
				// if the active taskcreate edit control exists use it's value
				NSItemGuid value = (TaskEditControl != null) ? TaskEditControl.CreateNewItemFolder : CachedCreateNewItemFolder;
				return value;
			}

			set
			{
				// Kept in the cache as well, so SaveTask can recover the folder if the editor
				// loses it.
				CachedCreateNewItemFolder = value;
				if (TaskEditControl != null)
				{
					TaskEditControl.CreateNewItemFolder = value;
				}
			}
		}

		public CreateNewTaskControl() : base()
		{
			// Set default splitter pane size:
			SplitterPosition = 325;
			// get config info
			_sSearchText = _rm.GetString("strSearch") ?? "Search";
			_txtSearch.Text = _sSearchText;
			_txtSearch.CssClass = "DefaultSearch";
		}

		public virtual IBaseTask SaveTask()
		{
			// if the control hasn't gotten the newItemFolder update, do so now
			if (TaskEditControl.CreateNewItemFolder.IsEmpty() && CachedCreateNewItemFolder.IsNotEmpty())
			{
				TaskEditControl.CreateNewItemFolder = CachedCreateNewItemFolder;
			}
			// save
			IBaseTask task = TaskEditControl.SaveTask();

			// turn off dirty flag
			PageDirtyControl pagedirty = GetPageDirtyControl(Page.Controls);
			if (pagedirty != null)
			{
				pagedirty.Dirty = false;
			}

			// return the task
			return task;
		}

		/// <summary>
		/// Should be called when the CreateNewTaskWindow is opened
		/// </summary>
		public virtual void ClearSessionCache()
		{
			EnsureChildControls();
			_cache.Clear();
			TaskEditControl.ClearSessionCache();
		}

		/// <summary>
		/// Called once per page load to set up the TaskTypesTree
		/// </summary>
		public virtual void LoadTaskTypesTree()
		{
			EnsureChildControls();
			// only load the tree if it doesn't have any items already - it may 
			// have had them set outside this function
			if (_tree.NodeCount == 0)
			{
				_tree.LoadTree();
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// cache for this page run
			_cache.ID = "m_c";
			// Added before the editor so the page instance cache holds the selected folder across
			// postbacks of this page.
			Controls.Add(_cache);

			// left pane
			_lp.ID = "m_lp";
			LeftSection.Controls.Add(_lp);
			_lp.CssClass = "BrarezaFullSizeAbsoluteDiv";
			_lp.Style["border-right"] = "solid 1px black";
			// Width rule for old Internet Explorer only: subtracts 1 pixel from the parent width
			// to make room for the 1px border.
			_lp.Style["#width"] = "expression(eval(this.parentElement.clientWidth-1))";

			// search
			_divSearch.ID = "m_divSearch";
			_lp.Controls.Add(_divSearch);
			_divSearch.Attributes.Add("class", "Search");
			// the TextBox
			_txtSearch.ID = "m_txtSearch";
			_divSearch.Controls.Add(_txtSearch);
			_txtSearch.Attributes.Add("style", "margin-right:10px;");

			// the TreeView of task types
			_divTree.ID = "m_divTree";
			_lp.Controls.Add(_divTree);
			_tree.ID = "m_tree";
			_divTree.Controls.Add(_tree);
			_tree.ShowRootItem = false;
			// Selecting a node posts back so OnTreeNodeSelected can swap the editor on the server.
			_tree.InnerTree.AutoPostBackOnSelect = true;
			_tree.TreeGuid = Trees.Configuration;
			// Limits the tree to task types the current user holds the create permission for.
			_tree.RequiredPermissions = new Guid[] { TaskPermission.Create };

			// right pane
			_rp.ID = "m_rp";
			RightSection.Controls.Add(_rp);
			_rp.CssClass = "BrarezaFullSizeAbsoluteDiv";
			_rp.Style["border-left"] = "solid 1px black";
			_rp.Style["#width"] = "expression(eval(this.parentElement.clientWidth-1))";

			_rps.ID = "m_rps";
			_rp.Controls.Add(_rps);
			_rps.CssClass = "BrarezaFullSizeAbsoluteDivSpace";

			_taskEditControl.ID = "m_tec";
			_rps.Controls.Add(_taskEditControl);

			// hook up events
			_tree.InnerTree.NodeSelected += new ComponentArt.Web.UI.TreeView.NodeSelectedEventHandler(OnTreeNodeSelected);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();

			_taskEditControl.LabelSelectTask.Text = Resources.GetString("selectATaskFromTree");
			_taskEditControl.LabelSelectTask.CssClass = "BrarezaTMLabel";
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			EnsureChildControls();
			// bind events
			_txtSearch.Attributes.Add("onkeyup", ClientID + "_OnKeyUp();");
			_txtSearch.Attributes.Add("onmouseup", ClientID + "_OnMouseUp();");
			// Enter (key code 13) is suppressed so typing in the search box never submits the
			// form.
			_txtSearch.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) return false;");
			_txtSearch.Attributes.Add("onfocus", ClientID + "_OnFocus();");
			_txtSearch.Attributes.Add("onblur", ClientID + "_OnBlur();");

			// The box still holding the placeholder text is shown with the default style; any
			// other text, including a typed word equal to the placeholder, shows as a real search.
			_txtSearch.CssClass = _txtSearch.Text == _sSearchText ? "DefaultSearch" : "Search";

			if (ShowSearch)
			{
				_divTree.Attributes.Add("class", "TreeBelowSearch");
			}
			else
			{
				_divTree.Attributes.Add("class", "TreeOnly");
				_divSearch.Style[HtmlTextWriterStyle.Display] = "none";
			}

			// The startup script is only registered when the page has a PageDirtyControl, because
			// the format arguments include that control's client ID.
			PageDirtyControl pagedirty = GetPageDirtyControl(Page.Controls);
			if (pagedirty != null)
			{
				string sScript = string.Format(_rm.GetString("pagescript_nonlocalized"), ClientID, pagedirty.ClientID, _rm.GetString("confirmText", EscapeFor.JavascriptString), _tree.InnerTree.ClientID, _txtSearch.ClientID, _sSearchText.Escape(EscapeFor.JavascriptString));
				Page.ClientScript.RegisterStartupScript(typeof(CreateNewTaskControl), "CreateNewOnSelectScript", sScript);
			}
		}

		/// <summary>
		/// Breadth-first at each level: the direct children are checked before any subtree is
		/// searched, then each child's subtree is searched in order. Returns the first match found,
		/// or null when the page has none.
		/// </summary>
		protected virtual PageDirtyControl GetPageDirtyControl(ControlCollection searchCollection)
		{
			PageDirtyControl pagedirty = null;
			foreach (Control view in searchCollection)
			{
				if (view is PageDirtyControl)
				{
					pagedirty = view as PageDirtyControl;
					break;
				}
			}
			if (pagedirty == null)
			{
				// keep calling recursively until we run out or find a valid one
				foreach (Control c in searchCollection)
				{
					pagedirty = GetPageDirtyControl(c.Controls);
					if (pagedirty != null)
					{
						break;
					}
				}
			}
			return pagedirty;
		}

		protected virtual void OnTreeNodeSelected(object sender, TreeViewNodeEventArgs evta)
		{
			// set task editor to this task type
			Guid aTaskTypeGuid = new Guid(evta.Node.Value);
			// Only replaces the editor's task type when the selected node names a different type,
			// so reselecting the current type keeps the editor's existing state. Item.GetItem's
			// result is cast with "as", so a node that is not a BrarezaTaskType sets TaskType to
			// null.
			if ((_taskEditControl.TaskType == null) || (aTaskTypeGuid != _taskEditControl.TaskType.Guid))
			{
				_taskEditControl.TaskType = Item.GetItem(aTaskTypeGuid) as BrarezaTaskType;
			}
		}
	}
}
