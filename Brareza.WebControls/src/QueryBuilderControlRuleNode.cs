#region Using directives
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
#endregion
using Brareza;
using Brareza.WebControls.Secure;
namespace Brareza.WebControls
{
	/// <summary>
	/// Contains the rule node data and methods to create a new rule node.
	/// </summary>
	[ToolboxItem(false)]
	public class QueryBuilderControlRuleNode
	{
		// Used for the design time editors to specify which "types" of rule nodes
		// a rule node can hold (if any).
		internal ArrayList _AllowedChildTypes = new ArrayList();
		
		// All Search Select Controls within
		// this rule
		private QueryBuilderControlSearchSelectControlCollection SearchSelectControlCollection;
		
		// All controls within
		// this rule
		private QueryBuilderControlControlCollection ControlCollection;
		
		// Defaults
		private String _Text = "";
		/// <summary>
		/// These text fields start empty rather than null, so RenderRuleNode can concatenate and
		/// assign them without null checks.
		/// </summary>
		private String _ActionText = "";
		private String _GroupingText = "";
		private String _InitialRuleText = "";
		private String _Value = "";
		private bool _Enable = true;

		// Populated
		private bool _IsInitialRule;
		private QueryBuilderControlCondition _Condition;
		private bool _Group;
		private bool _Action;
		/// <summary>
		/// Default count only; the setter below is what actually creates the controls, so the
		/// constructor leaves the collection empty until this property is assigned.
		/// </summary>
		private int _NumberOfSearchSelectControlsToCreate = 3;
		private string _ID = "";
		
		// Tree node for this rule
		private ComponentArt.Web.UI.TreeViewNode _Node;

		// Custom template for this rule
		private NavigationCustomTemplate _NavigationCustomNodeTemplate;

		#region PROPERTIES

		/// <summary>
		/// Gets the rule node text.
		/// </summary>
		[Category("Brareza"), Description("Gets the rule node text."), Bindable(true), Localizable(false), DefaultValue("")]
		public String Text
		{
			get{return _Text;}
		}
		
		/// <summary>
		/// Gets or Sets the action rule node text. When your rule node is of type 'action'.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the action rule node text. When your rule node is of type 'action'."), Bindable(true), Localizable(false), DefaultValue("")]
		public String ActionText
		{
			get{return _ActionText;}
			set{_ActionText = value;}
		}
		
		/// <summary>
		/// Gets or Sets the grouping rule node text. When your rule node is of type 'group'.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the grouping rule node text. When your rule node is of type 'group'."), Bindable(true), Localizable(false), DefaultValue("")]
		public String GroupingText
		{
			get{return _GroupingText;}
			set{_GroupingText = value;}
		}
		
		/// <summary>
		/// Gets or Sets the initial rule node text. Useualy the first rule node that appears, unless it's under a group rule node.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the initial rule node text. Useualy the first rule node that appears, unless it's under a group rule node."), Bindable(true), Localizable(false), DefaultValue("")]
		public String InitialRuleText
		{
			get{return _InitialRuleText;}
			set{_InitialRuleText = value;}
		}
		
		/// <summary>
		/// Gets or Sets if the current rule node is of type initial. If <c>true</c>, it will use the 'InitialRuleText' as the text.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets if the current rule node is of type initial. If <c>true</c>, it will use the 'InitialRuleText' as the text."), Bindable(true), Localizable(false), DefaultValue("")]
		public bool IsInitialRule
		{
			get{return _IsInitialRule;}
			set{_IsInitialRule = value;}
		}
		
		/// <summary>
		/// Gets or Sets the rule node value. Used for client side functionality.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the rule node value. Used for client side functionality."), Bindable(true), Localizable(false), DefaultValue("")]
		public String Value
		{
			get{return _Value;}
			set
			{
				_Value = value;
				// Requires Node to exist; the constructor creates it, but assigning a null Node
				// later makes this throw.
				_Node.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or Sets a QueryBuilderControlCondition object.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets a QueryBuilderControlCondition object."), Bindable(true), Localizable(false), DefaultValue("")]
		public QueryBuilderControlCondition Condition
		{
			get{return _Condition;}
			set{_Condition = value;}
		}
		
		/// <summary>
		/// Gets or Sets whether the current rule node is a group (nested) rule node.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets whether the current rule node is a group (nested) rule node."), Bindable(true), Localizable(false), DefaultValue("")]
		public bool Group
		{
			get{return _Group;}
			set{_Group = value;}
		}
		
		/// <summary>
		/// Gets or Sets whether this current rule node is an action rule node.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets whether this current rule node is an action rule node."), Bindable(true), Localizable(false), DefaultValue("")]
		public bool Action
		{
			get{return _Action;}
			set{_Action = value;}
		}

		/// <summary>
		/// Gets or Sets whether this current rule node is eanbled or not.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets whether this current rule node is eanbled or not."), Bindable(true), Localizable(false), DefaultValue("")]
		public bool Enable
		{
			get{return _Enable;}
			set{_Enable = value;}
		}

		/// <summary>
		/// Gets or Sets the number of SearchSelectControls to create for a rule node.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the number of SearchSelectControls to create for a rule node."), Bindable(true), Localizable(false), DefaultValue("")]
		public int NumberOfSearchSelectControlsToCreate
		{
			get{return _NumberOfSearchSelectControlsToCreate;}
			set
			{
				// Rebuilding discards any existing controls and their state; assigning the same
				// number still recreates them.
				_NumberOfSearchSelectControlsToCreate = value;

				/* when value is changed, lets remove whatever Search Select Control's we have on hand and create
				 * new ones with the appropriate ID's. */
				SearchSelectControls.Clear();
				int i=0;
				// Zero or a negative value leaves the collection empty.
				for(i=0; i<_NumberOfSearchSelectControlsToCreate; i++)
				{
					SearchSelectControls.Add(new SearchSelectControl());
					SearchSelectControls[i].Width = Unit.Pixel(160);
					// Enable is read at creation time only, so set Enable before this property for
					// the new controls to pick it up.
					SearchSelectControls[i].Enabled = _Enable;
					SearchSelectControls[i].EnableInlineEvents = _Enable;
					// IDs derive from the rule ID, e.g. ID "r1" gives "r1_0", "r1_1", "r1_2";
					// setting ID afterwards does not rename them.
					SearchSelectControls[i].ID = ID + "_" + i;
				}
			}
		}
		
		/// <summary>
		/// Gets or Sets the rule node ID.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the rule node ID."), Bindable(true), Localizable(false), DefaultValue("")]
		public String ID
		{
			get{return _ID;}
			set
			{
				_ID = value;

				/* also set's the Tree Nodes ID, and custom navigation template ID to value */
				_Node.ID = value;
				// The "t" prefix keeps the template ID distinct from the node ID while
				// ServerTemplateId points the node at it; both must be built the same way.
				_NavigationCustomNodeTemplate.ID = "t" + value;
				_Node.ServerTemplateId = "t" + value;
			}
		}
		
		/// <summary>
		/// Gets or Sets the Tree View Node.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the Tree View Node."), Bindable(true), Localizable(false), DefaultValue(null)]
		public ComponentArt.Web.UI.TreeViewNode Node
		{
			get{return _Node;}
			set{_Node = value;}
		}

		/// <summary>
		/// Gets or Sets the ComponentArt navigation custom template. Internal.
		/// </summary>
		[Category("Brareza"), Description("Gets or Sets the ComponentArt navigation custom template. Internal."), Bindable(true), Localizable(false), DefaultValue(null)]
		public NavigationCustomTemplate NavigationCustomNodeTemplate
		{
			get{return _NavigationCustomNodeTemplate;}
			set{_NavigationCustomNodeTemplate = value;}
		}
		
		/// <summary>
		/// Returns a collection of SearchSelectControls.
		/// </summary>
		[Description("Returns a collection of SearchSelectControls.")]
		public QueryBuilderControlSearchSelectControlCollection SearchSelectControls
		{
			get{return SearchSelectControlCollection;}
		}

		/// <summary>
		/// Returns a collection of controls.
		/// </summary>
		[Description("Returns a collection of controls.")]
		public QueryBuilderControlControlCollection Controls
		{
			get{return ControlCollection;}
		}

		#endregion
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public QueryBuilderControlRuleNode()
		{
			/* create a SearchSelectControl collection */
			SearchSelectControlCollection = new QueryBuilderControlSearchSelectControlCollection();
			ControlCollection = new QueryBuilderControlControlCollection();
			
			
			/* Create a Tree node for this parent node */
			Node = new ComponentArt.Web.UI.TreeViewNode();
			/* Set values */
			Node.LabelPadding = 0;
			Node.Expanded = true;
			Node.Indent = 20;
			
			/* Create a navigation custom template for this rule node */
			NavigationCustomNodeTemplate = new NavigationCustomTemplate();

		}
		
		/// <summary>
		/// Renders the rule node.
		/// </summary>
		public Control RenderRuleNode()
		{
			// Exactly one of the Action, Group, Initial or Condition branches runs, checked in
			// that order, so Action wins when several flags are set.
			Table table = new Table();
			table.CellPadding = 1;
			table.CellSpacing = 1;
			table.BorderWidth = 0;
			
			TableRow tableRow = new TableRow();
			TableCell tableCell = new TableCell();

			tableCell.Wrap = false;
			
			/* Set cell style */
			tableCell.Attributes.Add("style", "font-family: Verdana, Sans-Serif, MS Sans Serif; font-size: 11px;");
			
			LabelControl labelControl;
			
			/* if is action rule node, add action image before text */
			Image actionImage;
			if(Action == true)
			{
				actionImage = new Image();
				actionImage.ImageUrl = ResourceDealer.GetResourceLink("Action.gif", "QueryBuilderControl");
				actionImage.ImageAlign = ImageAlign.AbsMiddle;
				tableCell.Controls.Add(actionImage);
			}
			
			/* this is to avoid adding unnecessary HTML if we don't need to */
			String rText = "";
			
			/* Check what type of rule we're working with. Action, Group, Initial or Condition. */ 
			
			/* if current rule node is type Action rule node */
			if(Action == true)
			{
				labelControl = new LabelControl();
				labelControl.Text = ActionText;
				rText = ActionText;
				tableCell.Controls.Add(labelControl);
			
			/* if current rule node is type Group */
			}else if(Group == true){
				labelControl = new LabelControl();
				/* Set font bold */
				labelControl.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
				// rText keeps an HTML version of the label for the query expression, while the
				// label control gets the plain text.
				rText = "<b>" + GroupingText + "</b>";
				labelControl.Text = GroupingText;
				tableCell.Controls.Add(labelControl);
			
			/* if current rule node is type Initial */
			}else if(IsInitialRule == true){
				rText = InitialRuleText + "&nbsp;";
				labelControl = new LabelControl();
				labelControl.Text = InitialRuleText;
				tableCell.Controls.Add(labelControl);
				tableCell.Controls.Add(new LiteralControl("&nbsp;"));
			
			/* else if type is Condition */
			}else if(Condition != null){
				rText = Condition.RuleLabelText;
				// replaces % signs with the control (to be clicked upon)
				rText = rText.Replace("%", "<b>" + Condition.MenuText + "</b>&nbsp;");
				
				string text = "";
				
				// Will loop through string to find the '%' and the text before it, and add it to the tableCell.
				foreach(char word in Condition.RuleLabelText)
				{
					
					// Splits the same label into controls: text before each '%', then a bold menu
					// label and a non-breaking space; two adjacent '%' yield an empty label
					// between them.
					if(word == '%')
					{
						// add label control
						labelControl = new LabelControl();
						labelControl.Text = text;
						tableCell.Controls.Add(labelControl);
						text = "";
						
						// add menu text
						labelControl = new LabelControl();
						labelControl.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
						labelControl.Text = Condition.MenuText;
						tableCell.Controls.Add(labelControl);
						// add a space after control
						tableCell.Controls.Add(new LiteralControl("&nbsp;"));
					}else{
						// if the current letter is not a '%', add the letter to the previous letters in the string
						text += word;
					}
				}
				// add whatever's left in the string to the table cell
				if(text.Length > 0)
				{
					labelControl = new LabelControl();
					labelControl.Text = text;
					tableCell.Controls.Add(labelControl);
					text = "";
				}
			
			/* No Condition option has been set? */
			}else{
				labelControl = new LabelControl();
				labelControl.Text = "Error: Missing Condition Option Type";
				tableCell.Controls.Add(labelControl);
				tableCell.Controls.Add(new LiteralControl("&nbsp;"));
				rText = "Error: Missing Condition Option Type&nbsp;";
			}
			// for Build Query Expression
			_Text = rText;
			
			
			tableRow.Controls.Add(tableCell);
			
			/* add each search select control to the collection */
			if(Group == false)
			{
				// SearchSelect controls
				foreach(SearchSelectControl ssc in SearchSelectControlCollection)
				{
					tableCell = new TableCell();
					tableCell.Wrap = false;
					tableCell.Controls.Add(ssc);
					tableRow.Controls.Add(tableCell);
				}
				
				/* Individual controls */
				foreach(Control control in ControlCollection)
				{
					tableCell = new TableCell();
        			tableCell.Wrap = false;
					tableCell.Controls.Add(control);
					tableRow.Controls.Add(tableCell);
				}
			}
			table.Controls.Add(tableRow);
			
			// return table to custom navigation template
			return table;
		}
        
		/// <summary>
		/// Gets called by the navigation custom template to get the control.
		/// </summary>
        internal class RenderRuleNodeTemplate : ITemplate
		{
			/// <summary>
			/// Holds the one control instance; instantiating the template more than once moves that
			/// same control to the newest container.
			/// </summary>
			public Control Control;

			public RenderRuleNodeTemplate(Control control)
			{
				this.Control = control;
			}
			
			public void InstantiateIn(Control container)
			{
				container.Controls.Add(Control);
			}
		}
	}
}
