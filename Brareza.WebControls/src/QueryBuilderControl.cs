using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace Brareza.WebControls
{
	/// <summary>
	/// QueryBuilderControl enables the ability to build complex rule trees
	/// enabling users to create conditional queries.
	/// </summary>
	[ToolboxData("<{0}:QueryBuilderControl runat=server></{0}:QueryBuilderControl>"),
	Designer(typeof(Brareza.WebControls.QueryBuilderControlDesigner)),
	ToolboxBitmap(typeof(Brareza.WebControls.QueryBuilderControl), "QueryBuilderControl.QueryBuilderControl.bmp"),
	RenderCssAndJSFiles(true, true),
	Guid("C8F10AB2-6758-4dca-AD47-754C42ABD237"),
	InternalReadOnlyHandling()]
	public class QueryBuilderControl : BrarezaCompositeControl, IHierarchy
	{
		#region Declares
		internal bool _bIsInitialRule = true;
		
		/// <summary>
		/// Get the resources for this control
		/// </summary>
		private ResourceManager	rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

		private XmlDocument _asXML = new XmlDocument() { XmlResolver = null };
		private string _clientSideNodeIDToSelect = "";
		
		private const string ToXmlFieldName = "ToXml";

		private ComponentArt.Web.UI.TreeView treeView;

		private ToolbarButtonControl ToolbarButtonAddCondition = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonAddAction = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonCreateNestedGroup = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonRemoveNestedGroup = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonUp = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonDown = new ToolbarButtonControl();
		private ToolbarButtonControl ToolbarButtonDelete = new ToolbarButtonControl();

		internal QueryBuilderControlRuleNodeCollection RuleNodeCollection;
		internal QueryBuilderControlConditionCollection ConditionCollection;

		private ToolbarControl Toolbar;

		private string _InitialRuleLabelText = "";
		private string _InitialRuleType = "";
		private bool _EnableGrouping = true;
		private bool _AllowRootNodeDeletion = true;
		private string _TopDisplayText = "";
		private bool _ReadOnly = false;

		private bool _EnableToolbarActionButton = false;
		private bool _EnableToolbarDeleteButton = true;
		private bool _EnableToolbarConditionMenu = true;

		private bool _EnableDragging = true;

		private bool _ShowToolbarActionMenu = false;
		private string _ActionMenuText = "";
		private int _ActionRuleNodeNumberOfSearchSelectControls = 2;
		private string _ActionRuleLabelText = "";

		private string _GroupLabelText = "";

		private string _ConditionMenuText = "";

		private bool _IsCallback = false;
		#endregion

		#region Constructor
		public QueryBuilderControl()
			: base()
		{
			EnableScriptManager = true;
			
			this.RuleNodeCollection = new QueryBuilderControlRuleNodeCollection();
			this.ConditionCollection = new QueryBuilderControlConditionCollection();

			this._GroupLabelText = rm.GetString("NestedGroup");
			this._ConditionMenuText = rm.GetString("ConditionMenuText");
			this._ActionMenuText = rm.GetString("ActionMenuText");
			this._ActionRuleLabelText = rm.GetString("ActionRuleLabelText");
		}
		#endregion

		#region OnInit
		/// <summary>
		/// Raises the Init event. Handles the processing of the xml representation of the control sent from
		/// a client side control to the server, the processing of the control being called back from client script,
		/// and the processing of the control loading on the client side.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			_IsCallback = false;

			//----If IsPostBack & !IsCallback handle save: and fetch the posted form field. extract state from the posted XML document.
			//HandleCallBack, save session state
			if (Page.IsPostBack == true && Page.IsCallback == false)
			{
				string strValue;
				
				foreach(string name in this.Page.Request.Form.Keys)
				{
					if(name.StartsWith(this.UniqueID) && name.EndsWith(ToXmlFieldName) && name.Length == (this.UniqueID.Length + 1 + ToXmlFieldName.Length))
					{
						strValue = this.Page.Request.Form[name];
						if(strValue != "" && strValue != null)
						{
							_asXML.LoadXml(strValue);
							LoadSavedState();

							//we save even during postbacks to deal with multiple queries.aspx pages open in the session
							Context.Session["QBC_" + this.ID] = strValue;
						}
					}					
				}
			}
			else
			{
				foreach(string name in Context.Request.Params.AllKeys)
				{
					if(name != null && name.StartsWith("Cart_") && name.IndexOf("_Callback") > 0)
					{
						//This is a callback to the control toolkit!
						//handle the page differently, because during callbacks you must create all the child controls
						_IsCallback = true;
						break;
					}
				}

				//too many redirects in the toolkit for the Init method to create these child controls
				if(Page.IsPostBack == false && Page.IsCallback == false && _IsCallback == false)
				{
					Context.Session["QBC_" + this.ID] = null;
				}
					
				if(Page.IsCallback == true || _IsCallback == true)
				{
					if(Context.Session["QBC_" + this.ID] != null)
					{
						_asXML.LoadXml(Context.Session["QBC_" + this.ID].ToString());
						LoadSavedState();
					}
				}
			}
		}
		#endregion

		//we need this so that the org selecter knows when to create the treenodes containing the orgs
		//we need this becuase the treeview is being pulled out from under the orgselecter control
		#region OnPreRender
		/// <summary>
		/// Raises the PreRender event.
		/// Create label if top text is defined. Create hidden input and submit button. Creates TreeView.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			//Create the QueryBuilderControl's main div to hold the DynamicListControl utilities if any, the toolbar, and the tree view
			HtmlGenericControl MainDiv = new HtmlGenericControl("div");
			MainDiv.Attributes.Add("style", "border-width:0px; border-style:solid; background-color:#f5f5f7; width:100%; height:100%;");
			MainDiv.ID = "QueryBuilderControlMainDiv";

			//Display the text at the top of the control if it is not an empty string
			if(this._TopDisplayText != "")
			{
				HtmlGenericControl labelHolder;
				labelHolder = new HtmlGenericControl("div");
				labelHolder.Attributes.Add("style", "border-width:0px; border-style:solid; height:23px; width:100%; font-family: Verdana, Sans-Serif, MS Sans Serif;");
				labelHolder.InnerText = this._TopDisplayText;
				MainDiv.Controls.Add(labelHolder);
			}

			//Create the hidden form field and its value is the XML representation of the control's state.
			HtmlInputHidden hidden = new HtmlInputHidden();
			hidden.ID = ToXmlFieldName;
			hidden.Name = hidden.ID;

			if (_IsCallback == false || Page.IsCallback == true)
				hidden.Value = this.RenderClientXML();
			else
				hidden.Value = "";

			MainDiv.Controls.Add(hidden);

			//Create the submit button but don't display it. The button is used via client side script to initiate a Postback form the client back to the server
			HtmlInputSubmit formSubmitButton = new HtmlInputSubmit();
			formSubmitButton.ID = "QBHSubmit";
			formSubmitButton.Style.Add(HtmlTextWriterStyle.Display, "none");
			MainDiv.Controls.Add(formSubmitButton);
			this.ScriptManager.ClientObjects.AddControl("QBSubmit", formSubmitButton, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

			//Create the controls holder div and give it a style attribute that will display its childs correctly.
			//Create the query builder control's toolbar and add it to the controls input holder div.
			HtmlGenericControl controlsInputHolder;
			controlsInputHolder = new HtmlGenericControl("div");
			controlsInputHolder.Attributes.Add("style", "border-width:0px; border-style:solid; width:100%; padding:0px");
			controlsInputHolder.Controls.Add(this.GenerateToolbar());
			MainDiv.Controls.Add(controlsInputHolder);

			MainDiv.Controls.Add(this.TVControl);

			this.Controls.Add(MainDiv);

			//This is based on a workaround way for component art
			//Added _IsCallback to this if statement becuase the ID's of all the orgselecters are being changed in the page even for a callback.
			if(_IsCallback == false && Page.IsCallback == true)
			{
				TVControl.ID += "_" + this.TVControl.ClientID;
			}

			base.OnPreRender (e);
		}		
		#endregion

		#region RenderBeginTag
		/// <summary>
		/// Renders HTML opening tag along with all needed rule nodes, conditions, and client side code.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			
			//Add the necessary components to the client side object model.
			this.ScriptManager.ClientObjects.AddControl("tree", this.treeView, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);

			this.ScriptManager.ClientObjects.AddControl("toolbarAddCondition", this.ToolbarButtonAddCondition, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
						
			if (this._ShowToolbarActionMenu == true)
				this.ScriptManager.ClientObjects.AddControl("toolbarAddAction", this.ToolbarButtonAddAction, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			if (this._EnableGrouping == true)
			{
				this.ScriptManager.ClientObjects.AddControl("toolbarButtonCreateNestedGroup", this.ToolbarButtonCreateNestedGroup, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.ScriptManager.ClientObjects.AddControl("toolbarButtonRemoveNestedGroup", this.ToolbarButtonRemoveNestedGroup, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			}
			this.ScriptManager.ClientObjects.AddControl("toolbarButtonUp", this.ToolbarButtonUp, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.AddControl("toolbarButtonDown", this.ToolbarButtonDown, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.ModifyClientObject("bAllowRootNodeDelete", this._AllowRootNodeDeletion.ToString().ToLower());
			this.ScriptManager.ClientObjects.AddControl("toolbarButtonDelete", this.ToolbarButtonDelete, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);

			//
			//render the array to the client side
			//
			string strConditionType;
			foreach(QueryBuilderControlCondition qCondition in this.ConditionCollection)
			{
				strConditionType = "";
				strConditionType = "<script type='text/javascript'>";
				string strEncodedConditionType = HttpUtility.JavaScriptStringEncode(qCondition.Type);
				strConditionType += "window['ConditionType" + strEncodedConditionType + "'] = new Array(" + qCondition.AllowedChildTypes.Count + ");";
				for(int nCounter = 0; nCounter < qCondition.AllowedChildTypes.Count; nCounter++)
				{
					strConditionType += "window['ConditionType" + strEncodedConditionType + "']["  + nCounter + "] = '" + HttpUtility.JavaScriptStringEncode(Convert.ToString(qCondition.AllowedChildTypes[nCounter])) + "';";
				}
				strConditionType += "</" + "script>";
				writer.Write(strConditionType);
			}
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.sscArray = new Array()");

			foreach (QueryBuilderControlRuleNode qrn in this.RuleNodes)
			{
				string strEncodedRuleNodeID = HttpUtility.JavaScriptStringEncode(qrn.ID);
				this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.sscArray['" + strEncodedRuleNodeID + "'] = new Array()");
				foreach (SearchSelectControl ssc in qrn.SearchSelectControls)
				{
					this.ScriptManager.ClientObjects.AddDependancy("window." + ssc.ClientID);
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.sscArray['" + strEncodedRuleNodeID + "'].push(window." + ssc.ClientID + ")");
				}
			}
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.updateUIFromServerScript()");
			
			base.RenderBeginTag (writer);
		}

		/// <summary>
		/// Renders an HTML closing tag.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag (HtmlTextWriter writer)
		{
			base.RenderEndTag (writer);
		}
		#endregion

		#region CreateRuleNode

		/// <summary>
		/// Called by LoadSavedState. When loading state. Creates a rule node.
		/// </summary>
		/// <param name="strNodeID">The ID of the node to be created</param>
		/// <param name="strParentNodeID">The ID of the node's parent node</param>
		/// <param name="strNodeType">The type of node to create. (i.e. Inclusion, Exclusion, or Action)</param>
		/// <param name="nSearchSelectControlsToCreate">The number of search select controls to create</param>
		public void CreateRuleNode(string strNodeID, string strParentNodeID, string strNodeType, int nSearchSelectControlsToCreate)
		{
			#region Debug Code

			if (strNodeID.Contains(" "))
				throw new Exception("Variable strNodeID contains a space. Spaces are not allowed in Node IDs.");
			#endregion

			foreach (QueryBuilderControlRuleNode qRuleNode in this.RuleNodeCollection)
			{
				if (qRuleNode.ID == strNodeID)
					return;
			}

			QueryBuilderControlRuleNode newRuleNode = new QueryBuilderControlRuleNode();
			newRuleNode.ID = strNodeID;
			if(this._ReadOnly == true)
			{
				newRuleNode.Enable = false;
			}
			else
			{
				newRuleNode.Enable = true;
			}

			if (strNodeType == "group")
			{
				newRuleNode.Group = true;
				newRuleNode.GroupingText = this._GroupLabelText;
			}
			else
				newRuleNode.Group = false;

			if (strNodeType == "action")
			{
				newRuleNode.Action = true;
				newRuleNode.ActionText = this._ActionRuleLabelText;
			}
			else
				newRuleNode.Action = false;

			newRuleNode.IsInitialRule = false;

			string strValue = "";
			strValue = "type=\"" + strNodeType + "\"";
			newRuleNode.Value = strValue;
			if (newRuleNode.Action == false)
			{
				if (strNodeType != "group")
				{
					bool bFound = false;
					//set condition and set the initial rule text
					foreach (QueryBuilderControlCondition qCondition in this.ConditionCollection)
					{
						if (qCondition.Type == strNodeType)
						{
							bFound = true;
							newRuleNode.Condition = qCondition;
							newRuleNode.NumberOfSearchSelectControlsToCreate = nSearchSelectControlsToCreate;
							if (_bIsInitialRule == true)
							{
								newRuleNode.IsInitialRule = true;
								newRuleNode.InitialRuleText = this.InitialRuleLabelText;
							}
							break;
						}
					}
					if (bFound == false) 
						throw new Exception("Condition does not exist. The new rule node that you are creating is using the condition: '" + strNodeType + "'. You must create the condition first before calling CreateRuleNode.");
				}
			}
			else
			{
				newRuleNode.NumberOfSearchSelectControlsToCreate = nSearchSelectControlsToCreate;
			}

			newRuleNode.NavigationCustomNodeTemplate.Template = new QueryBuilderControlRuleNode.RenderRuleNodeTemplate(newRuleNode.RenderRuleNode());
			
			if (newRuleNode.IsInitialRule == true)
				_bIsInitialRule = false;
			
			this.RuleNodes.Add(newRuleNode);
			
			//Startup Logic: Before our first rule node is added to the tree view (see point 1. for details on this)
			//we want to set the selected node to be the first node added
			//if we do not do this then the this.TreeView.FindNodeById(strParentNodeID) can return null which produces an exception.
			//Only needs to be done once on startup. Keep this code in here.
			if (this.TVControl.Nodes.Count == 0)
					this.TVControl.SelectedNode = newRuleNode.Node;

			if (this._clientSideNodeIDToSelect == newRuleNode.ID)
					this.TVControl.SelectedNode = newRuleNode.Node;

			if(strParentNodeID != null)
			{
				//This if statement deals with the initial rule if it has a parent node and
				//	if it has a parent node then all other rule nodes have the parent node
				//be null and they will be added to the treecontrol nodecollection via
				//the else statement

				//the node will be null if it is the first node of the treeview!
				//point 1
				if(this.TVControl.FindNodeById(strParentNodeID) != null)
					this.TVControl.FindNodeById(strParentNodeID).Nodes.Add(newRuleNode.Node);
			}
			else
			{
				//This else statement adds all rule nodes to the tree control that do not
				//have a parent node
				this.TVControl.Nodes.Add(newRuleNode.Node);
			}
			
			this.TVControl.ServerTemplates.Add(newRuleNode.NavigationCustomNodeTemplate);
		}
		#endregion

		#region GenerateToolbar
		private Control GenerateToolbar()
		{
			this.Toolbar = new ToolbarControl();
			this.Toolbar.EnableViewState = true;
			this.Toolbar.ID = "QBCToolBar";

			#region Condition Button
			ToolbarButtonAddCondition.Text = _ConditionMenuText;
			if(this._ReadOnly == false)
			{
				ToolbarButtonAddCondition.Enabled = _EnableToolbarConditionMenu;
			}
			else
			{
				ToolbarButtonAddCondition.Enabled = false;
			}
			ToolbarButtonAddCondition.ToolTip = _ConditionMenuText;
			ToolbarButtonAddCondition.LeftIconUrl = ResourceDealer.GetResourceLink("AddQuery.gif", "QueryBuilderControl");
			ToolbarButtonAddCondition.DisabledLeftIconUrl = ResourceDealer.GetResourceLink("AddQueryd.gif", "QueryBuilderControl");
			ToolbarButtonAddCondition.RightIconUrl = ResourceDealer.GetResourceLink("drop_down.gif", "MenuButtonControl");
			ToolbarButtonAddCondition.ID = "AddConditionMenu";

			ToolbarButtonControl tbc;
			foreach (QueryBuilderControlCondition condition in this.ConditionCollection)
			{
				tbc = new ToolbarButtonControl();
				tbc.Text = condition.MenuText;
				if(this._ReadOnly == true)
				{
					tbc.Enabled = false;
				}
				else
				{
					tbc.Enabled = true;
				}
				tbc.LeftIconUrl = ResourceDealer.GetResourceLink("empty.gif", "MenuControl");
				tbc.ToolTip = condition.MenuText;
				tbc.LeftPadding = Unit.Pixel(32);
				tbc.CssClass = "ToolbarMenuItem";
				tbc.CssClassHover = "ToolbarMenuItemHover";
				tbc.Value = condition.Type;
				tbc.ClientSideOnClick = this.ClientID + ".addRuleNode";

				ToolbarButtonAddCondition.ToolbarButtons.Add(tbc);
			}

			this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonAddCondition);
			#endregion

			#region Action Button
			if (this._ShowToolbarActionMenu == true)
			{
				ToolbarButtonAddAction.Text = _ActionMenuText;
				if(this._ReadOnly == false)
				{
					ToolbarButtonAddAction.Enabled = _EnableToolbarActionButton;
				}
				else
				{
					ToolbarButtonAddAction.Enabled = false;
				}

				ToolbarButtonAddAction.ToolTip = _ActionMenuText;
				ToolbarButtonAddAction.LeftIconUrl = ResourceDealer.GetResourceLink("AddAction.gif", "QueryBuilderControl");
				ToolbarButtonAddAction.DisabledLeftIconUrl = ResourceDealer.GetResourceLink("AddActiond.gif", "QueryBuilderControl");
				ToolbarButtonAddAction.ID = "AddActionMenu";
				ToolbarButtonAddAction.ClientSideOnClick = this.ClientID + ".addActionRuleNode";

				this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonAddAction);
			}
			#endregion

			#region Group: Create
			if (this._EnableGrouping == true)
			{
				this.ToolbarButtonCreateNestedGroup.IconUrl = ResourceDealer.GetResourceLink("Nest.gif", "QueryBuilderControl");
				this.ToolbarButtonCreateNestedGroup.IconHoverUrl = ResourceDealer.GetResourceLink("Nesth.gif", "QueryBuilderControl");
				this.ToolbarButtonCreateNestedGroup.DisabledIconUrl = ResourceDealer.GetResourceLink("Nestd.gif", "QueryBuilderControl");
				this.ToolbarButtonCreateNestedGroup.ToolTip = rm.GetString("CreateNestedGroup");
				if(this._ReadOnly == false)
				{
					ToolbarButtonCreateNestedGroup.Enabled = true;
				}
				else
				{
					ToolbarButtonCreateNestedGroup.Enabled = false;
				}
				this.ToolbarButtonCreateNestedGroup.ClientSideOnClick = this.ClientID + ".toolbarButtonClickCreateNestedGroup";

				this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonCreateNestedGroup);
			
				#region Group: Remove
				this.ToolbarButtonRemoveNestedGroup.IconUrl = ResourceDealer.GetResourceLink("Nestremove.gif", "QueryBuilderControl");
				this.ToolbarButtonRemoveNestedGroup.IconHoverUrl = ResourceDealer.GetResourceLink("Nestremoveh.gif", "QueryBuilderControl");
				this.ToolbarButtonRemoveNestedGroup.DisabledIconUrl =ResourceDealer.GetResourceLink("Nestremoved.gif", "QueryBuilderControl");
				
				this.ToolbarButtonRemoveNestedGroup.ToolTip = rm.GetString("RemoveNestedGroup");
				this.ToolbarButtonRemoveNestedGroup.Enabled = false;
				this.ToolbarButtonRemoveNestedGroup.ClientSideOnClick = this.ClientID + ".toolbarButtonClickRemoveNestedGroup";

				this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonRemoveNestedGroup);
				#endregion
			}
			#endregion

			#region Up Button
			if (!this._EnableGrouping)
			{
				this.ToolbarButtonUp.CssClass = "ToolbarButtonPadded";
				this.ToolbarButtonUp.CssClassHover = "ToolbarButtonHoverPadded";
			}
			
			this.ToolbarButtonUp.IconUrl = ResourceDealer.GetResourceLink("ArrowUp.gif", "QueryBuilderControl");
			this.ToolbarButtonUp.IconHoverUrl = ResourceDealer.GetResourceLink("ArrowUph.gif", "QueryBuilderControl");
			this.ToolbarButtonUp.DisabledIconUrl = ResourceDealer.GetResourceLink("ArrowUpd.gif", "QueryBuilderControl");
			this.ToolbarButtonUp.ToolTip = rm.GetString("Up");
			this.ToolbarButtonUp.Enabled = false;
			this.ToolbarButtonUp.Value = "Up";

			this.ToolbarButtonUp.ClientSideOnClick = this.ClientID + ".toolbarButtonClick";
			this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonUp);
			#endregion
			
			#region Down Button
			this.ToolbarButtonDown.IconUrl = ResourceDealer.GetResourceLink("ArrowDown.gif", "QueryBuilderControl");
			this.ToolbarButtonDown.IconHoverUrl = ResourceDealer.GetResourceLink("ArrowDownh.gif", "QueryBuilderControl");
			this.ToolbarButtonDown.DisabledIconUrl = ResourceDealer.GetResourceLink("ArrowDownd.gif", "QueryBuilderControl");
			this.ToolbarButtonDown.ToolTip = rm.GetString("Down");
			this.ToolbarButtonDown.Enabled = false;
			this.ToolbarButtonDown.Value = "Down";

			this.ToolbarButtonDown.ClientSideOnClick = this.ClientID + ".toolbarButtonClick";
			this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonDown);
			#endregion

			//A separator to keep the from looking skrunched up
			this.Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

			#region Delete Button
			this.ToolbarButtonDelete.IconUrl = ResourceDealer.GetResourceLink("icon_delete.gif", "ToolbarControl");
			this.ToolbarButtonDelete.IconHoverUrl = ResourceDealer.GetResourceLink("icon_delete_hover.gif", "ToolbarControl");
			this.ToolbarButtonDelete.DisabledIconUrl = ResourceDealer.GetResourceLink("icon_delete_disabled.gif", "ToolbarControl");
			this.ToolbarButtonDelete.ToolTip = rm.GetString("Delete");

			if(this._ReadOnly == false)
			{
				ToolbarButtonDelete.Enabled = _EnableToolbarDeleteButton;
			}
			else
			{
				ToolbarButtonDelete.Enabled = false;
			}
			this.ToolbarButtonDelete.ClientSideOnClick = this.ClientID + ".toolbarDeleteButton_onClick";
			
			this.Toolbar.ToolbarButtons.Add(this.ToolbarButtonDelete);
			#endregion
			
			if(this.TVControl.Nodes.Count == 0)
			{
				//initial state has no TreeView nodes!
				ToolbarButtonAddAction.Enabled = false;
				ToolbarButtonCreateNestedGroup.Enabled = false;
				ToolbarButtonRemoveNestedGroup.Enabled = false;
				ToolbarButtonUp.Enabled = false;
				ToolbarButtonDown.Enabled = false;
				ToolbarButtonDelete.Enabled = false;
			}
			else if(((ComponentArt.Web.UI.TreeViewNode)this.TVControl.Nodes[0]).Value == "type=\"group\"" && this.AllowRootNodeDeletion == false)
			//Check to see if the first node of the tree is the root.
			//If it is, and _AllowRootNodeDeletion is false
			//We disable the delete button since we don't want the root node deleted.
			{
				ToolbarButtonDelete.Enabled = false;
			}

			return Toolbar;
		}
		#endregion

		//this is where all the state is taken out of the xml document and made into a state
		#region LoadSavedState
		private void LoadSavedState()
		{
			if(this._asXML.InnerXml == "")
				return;

			//get the localized text labels for the rule nodes
			XmlNodeList nodeList = this._asXML.GetElementsByTagName("initialRuleLabelText");
			if(nodeList.Item(0) != null)
				this._InitialRuleLabelText = nodeList.Item(0).InnerText.ToString();

			//get the localized text labels for the rule nodes
			nodeList = this._asXML.GetElementsByTagName("initialRuleType");
			if(nodeList.Item(0) != null)
				this._InitialRuleType = nodeList.Item(0).InnerText.ToString();

			//Find the enable grouping element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("enableGrouping");
			if(nodeList.Item(0) != null)
				this._EnableGrouping = bool.Parse(nodeList.Item(0).InnerText);

			//Find the allow root node deletion element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("allowRootNodeDeletion");
			if(nodeList.Item(0) != null)
				this._AllowRootNodeDeletion = bool.Parse(nodeList.Item(0).InnerText);

			//Find the grouping text element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("groupLabelText");
			if(nodeList.Item(0) != null)
				this._GroupLabelText = nodeList.Item(0).InnerText.ToString();

			//Find the top display text element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("topDisplayText");
			if(nodeList.Item(0) != null)
				this._TopDisplayText = nodeList.Item(0).InnerText.ToString();

			//Find the read-only element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("readOnly");
			if(nodeList.Item(0) != null)
				this._ReadOnly = bool.Parse(nodeList.Item(0).InnerText);

			//Find the enable toolbar action element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("enableToolbarActionButton");
			if(nodeList.Item(0) != null)
				this._EnableToolbarActionButton = bool.Parse(nodeList.Item(0).InnerText);

			//Find the enable toolbar delete element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("enableToolbarDeleteButton");
			if(nodeList.Item(0) != null)
				this._EnableToolbarDeleteButton = bool.Parse(nodeList.Item(0).InnerText);
			
			//Find the enable toolbar condition menu element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("enableToolbarConditionMenu");
			if(nodeList.Item(0) != null)
				this._EnableToolbarConditionMenu = bool.Parse(nodeList.Item(0).InnerText);

			//Find the enable dragging element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("enableDragging");
			if(nodeList.Item(0) != null)
				this._EnableDragging = bool.Parse(nodeList.Item(0).InnerText);

			//Find the enable toolbar action menu element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("showToolbarActionMenu");
			if(nodeList.Item(0) != null)
				this._ShowToolbarActionMenu = bool.Parse(nodeList.Item(0).InnerText);

			//Find the node to be selected element in the xml document.
			nodeList = this._asXML.GetElementsByTagName("nodeToSelect");
			this._clientSideNodeIDToSelect = "";
			if(nodeList.Item(0) != null)
				this._clientSideNodeIDToSelect = nodeList.Item(0).Attributes["id"].InnerText;

			//Load all default and user defined values for the action menu.
			nodeList = this._asXML.GetElementsByTagName("actionMenu");
			foreach(XmlNode actionMenu in nodeList)
			{
				if (actionMenu.ChildNodes[0].Name == "actionMenuText")
					this._ActionMenuText = actionMenu.ChildNodes[0].InnerText.ToString();

				if (actionMenu.ChildNodes[1].Name == "numberOfSearchSelectControls")
						this._ActionRuleNodeNumberOfSearchSelectControls = Convert.ToInt32(actionMenu.ChildNodes[1].InnerText);

				if (actionMenu.ChildNodes[2].Name == "ruleLabelText")
					this._ActionRuleLabelText =  actionMenu.ChildNodes[2].InnerText;
			}
			this.ConditionCollection.Clear();

			//Load all condition types.
			nodeList = this._asXML.GetElementsByTagName("conditionMenu");
			foreach(XmlNode conditionMenu in nodeList)
			{
				if (conditionMenu.ChildNodes[0].Name == "conditionMenuText")
					this._ConditionMenuText = conditionMenu.ChildNodes[0].InnerText.ToString();

				if (conditionMenu.ChildNodes[1].Name == "options")
				{
					QueryBuilderControlCondition qCondition;
					foreach(XmlNode option in conditionMenu.ChildNodes[1])
					{
						qCondition = new QueryBuilderControlCondition();

						qCondition.Type = option.Attributes["type"].Value;

						if (option.ChildNodes[0].Name == "menuText")
							qCondition.MenuText = option.ChildNodes[0].InnerText;
						if (option.ChildNodes[1].Name == "ruleLabelText")
							qCondition.RuleLabelText = option.ChildNodes[1].InnerText;
						if (option.ChildNodes[2].Name == "numberOfSearchSelectControls")
							qCondition.NumberOfSearchSelectControls = Convert.ToInt32(option.ChildNodes[2].InnerText);
						if (option.ChildNodes[3].Name == "allowedChildTypes")
						{
							foreach (XmlNode allowedChildType in option.ChildNodes[3])
							{
								qCondition.AllowedChildTypes.Add(allowedChildType.InnerText);
							}
						}
						this.ConditionCollection.Add(qCondition);
					}
				}
			}
			this.RuleNodeCollection.Clear();
			XmlNodeList ruleNodeCollection = _asXML.GetElementsByTagName("ruleNodes");
			if (ruleNodeCollection.Count > 0 && ruleNodeCollection[0].ChildNodes.Count > 0 )
				RuleNodeJourney(ruleNodeCollection[0].ChildNodes[0], null);
			
			string strRuleNodeID = "";
			string strSearchSelectControlID = "";
			int SearchSelectControlWidth = 0;
			string SearchSelectControlDefaultText = "";
			bool bSearchSelectControlShowBrowseButton = false;
			bool bSearchSelectControlEnableDynamicListFiltering = false;
			int nSearchSelectControlMaxHeight = 0;
			int nSearchSelectControlMaxItemCount = 0;
			int nSearchSelectControlMaxLength = 0;
			bool bSearchSelectControlShowDropDownArrow = true;
			string strSearchSelectControlClientSideOnBrowseButtonClick = "";
			bool bSearchSelectControlMustMatch = false;
			string strSearchSelectControlClientSideOnSelectionChange = "";
			int nSearchSelectControlSearchTimeout = 0;
			string strSearchSelectControlSelectedValue = "";
			string strSearchSelectControlSelectedText = "";
			XmlNodeList controlsCollection = this._asXML.GetElementsByTagName("controls");
			ArrayList alItems = new ArrayList();
			ArrayList alItemsValue = new ArrayList();

			//THIS INNER FOREACH LOOP ISN'T NEEDED, BUT IT DOES MAKE THE LOGIC EASIER TO FOLLOW
			foreach(XmlNode collection in controlsCollection)
			{
				foreach(XmlNode ruleNode in collection.ChildNodes)
				{
					strRuleNodeID = ruleNode.Attributes["nodeId"].InnerText;

					foreach(XmlNode searchSelectControl in ruleNode.ChildNodes)
					{
						strSearchSelectControlID = searchSelectControl.Attributes["id"].InnerText;
						SearchSelectControlWidth = Convert.ToInt32(Unit.Parse(searchSelectControl.Attributes["width"].InnerText).Value);
						SearchSelectControlDefaultText = searchSelectControl.Attributes["defaultText"].InnerText;
						bSearchSelectControlShowBrowseButton = bool.Parse(searchSelectControl.Attributes["showBrowseButton"].InnerText);
						bSearchSelectControlEnableDynamicListFiltering = bool.Parse(searchSelectControl.Attributes["enableDynamicListFiltering"].InnerText);
						nSearchSelectControlMaxHeight = Convert.ToInt32(searchSelectControl.Attributes["maxHeight"].InnerText);
						nSearchSelectControlMaxItemCount = Convert.ToInt32(searchSelectControl.Attributes["maxItemCount"].InnerText);
						nSearchSelectControlMaxLength = Convert.ToInt32(searchSelectControl.Attributes["maxLength"].InnerText);
						bSearchSelectControlShowDropDownArrow = bool.Parse(searchSelectControl.Attributes["showDropDownArrow"].InnerText);
						strSearchSelectControlClientSideOnBrowseButtonClick = searchSelectControl.Attributes["clientSideOnBrowseButtonClick"].InnerText;
						bSearchSelectControlMustMatch = bool.Parse(searchSelectControl.Attributes["mustMatch"].InnerText);
						strSearchSelectControlClientSideOnSelectionChange = searchSelectControl.Attributes["clientSideOnSelectionChange"].InnerText;
						nSearchSelectControlSearchTimeout = Convert.ToInt32(searchSelectControl.Attributes["searchTimeout"].InnerText);

						if(searchSelectControl.Attributes["selectedValue"] != null)
							strSearchSelectControlSelectedValue = searchSelectControl.Attributes["selectedValue"].InnerText;
						else
							strSearchSelectControlSelectedValue = "";

						strSearchSelectControlSelectedText = "";
						if(bSearchSelectControlMustMatch == false)
						{
							if(searchSelectControl.Attributes["selectedText"] != null)
								strSearchSelectControlSelectedText = searchSelectControl.Attributes["selectedText"].InnerText;
						}

						alItems.Clear();
						alItemsValue.Clear();
						foreach(XmlNode item in searchSelectControl.ChildNodes)
						{
							foreach(XmlNode itemz in item)
							{
								alItems.Add(itemz.Attributes["text"].InnerText);
								alItemsValue.Add(itemz.Attributes["value"].InnerText);
							}
						}

						//now we that we have all of the values lets find the rule node and the appropriate search select control
						foreach(QueryBuilderControlRuleNode ruleNodeFromCollection in this.RuleNodes)
						{
							if(ruleNodeFromCollection.ID == strRuleNodeID)
							{
								foreach(SearchSelectControl sscOB in ruleNodeFromCollection.SearchSelectControls)
								{
									if(sscOB.ID == strSearchSelectControlID)
									{
										sscOB.Width = SearchSelectControlWidth;
										sscOB.DefaultText = SearchSelectControlDefaultText;
										sscOB.ShowBrowseButton = bSearchSelectControlShowBrowseButton;
										sscOB.EnableDynamicListFiltering = bSearchSelectControlEnableDynamicListFiltering;
										sscOB.MaxHeight = nSearchSelectControlMaxHeight;
										sscOB.MaxItemCount = nSearchSelectControlMaxItemCount;
										sscOB.MaxLength = nSearchSelectControlMaxLength;
										sscOB.ShowDropDownArrow = bSearchSelectControlShowDropDownArrow;
										sscOB.ClientSideOnBrowseButtonClick = strSearchSelectControlClientSideOnBrowseButtonClick;
										sscOB.MustMatch = bSearchSelectControlMustMatch;
										sscOB.ClientSideOnSelectionChange = strSearchSelectControlClientSideOnSelectionChange;
										sscOB.SearchTimeout = nSearchSelectControlSearchTimeout;
										sscOB.SelectedValue = strSearchSelectControlSelectedValue;
										if(sscOB.MustMatch == false)
											sscOB.SelectedText = strSearchSelectControlSelectedText;
										sscOB.Add((string[])alItems.ToArray(typeof(string)), (string[])alItemsValue.ToArray(typeof(string)));
										break;
									}
								}
								break;
							}
						}
					}
				}
			}
		}
		#endregion

		#region GetTheNumberOfSearchSelectControlsToCreateFromNodeID
		/// <summary>
		/// Gets the number of search select controls associated with a rule node.
		/// </summary>
		/// <param name="strID">The ID of a rule node.</param>
		/// <param name="strType">The type of rule node to create. (i.e. Inclusion, Exclusion, or Action).</param>
		/// <returns>The number of search select controls that should be created with each rule node.</returns>
		private int GetTheNumberOfSearchSelectControlsToCreateFromNodeID(string strID, string strType)
		{
			int nReturn = 0;
			string strNodeID = "";

			if (strType == "action")
			{
				nReturn = this._ActionRuleNodeNumberOfSearchSelectControls;
			}
			else
			{
				foreach(QueryBuilderControlCondition qCondition in this.ConditionCollection)
				{
					if (qCondition.Type == strType)
					{
						nReturn = qCondition.NumberOfSearchSelectControls;
						break;
					}
				}
			}

			XmlNodeList nodeList = this._asXML.GetElementsByTagName("controls");
			foreach(XmlNode controls in nodeList)
			{
				foreach(XmlNode ruleNodeControlCollection in controls.ChildNodes)
				{
					strNodeID = ruleNodeControlCollection.Attributes["nodeId"].InnerText;
					if(strNodeID == strID)
					{
						nReturn = ruleNodeControlCollection.ChildNodes.Count;
						break;
					}
				}
			}
			return nReturn;
		}
		#endregion

		#region RuleNodeJourney
		/// <summary>
		/// Recursively traverses the XML document to pull out all the rule nodes and create them.
		/// </summary>
		/// <param name="xmlRuleNode">The current xml node</param>
		/// <param name="strParentNodeID">The current node's parent node's ID</param>
		private void RuleNodeJourney(XmlNode xmlRuleNode, string strParentNodeID)
		{
			string strID = "";
			string strType = "";
			int nSearchSelectControlsToCreate = 0;
			strID = xmlRuleNode.Attributes["id"].Value;
			strType = xmlRuleNode.Attributes["type"].Value;
			nSearchSelectControlsToCreate = this.GetTheNumberOfSearchSelectControlsToCreateFromNodeID(strID, strType);
			
			CreateRuleNode(strID, strParentNodeID, strType, nSearchSelectControlsToCreate);
			
			for(int nCounter = 0; nCounter < xmlRuleNode.ChildNodes.Count; nCounter++)
			{
				if (xmlRuleNode.ChildNodes[nCounter] != null)
					RuleNodeJourney(xmlRuleNode.ChildNodes[nCounter], strID);
			}

			if (xmlRuleNode.NextSibling != null)
			{
				string strID2 = null;
				if (xmlRuleNode.ParentNode.Name != "ruleNodes" && xmlRuleNode.ParentNode.Attributes["id"].Value != null)
				{
					strID2 = xmlRuleNode.ParentNode.Attributes["id"].Value;
				}
				RuleNodeJourney(xmlRuleNode.NextSibling, strID2);
			}
		}
		#endregion

		#region RenderClientXML
		/// <summary>
		/// Renders complete xml descriptiopn of the control's current state, built by the client side script, to pass in the document
		/// body of the html document.  
		/// </summary>
		/// <returns>An xml representation of of the control's current state</returns>
		private string RenderClientXML()
		{
			string childXml = "";
			

			childXml = "<queryBuilderControl>";

			childXml += "<initialRuleLabelText>";
			childXml += XmlEscape(this._InitialRuleLabelText);
			childXml += "</initialRuleLabelText>\r\n";

			childXml += "<initialRuleType>";
			childXml += XmlEscape(this._InitialRuleType);
			childXml += "</initialRuleType>\r\n";

			childXml += "<enableGrouping>";
			childXml += this._EnableGrouping.ToString();
			childXml += "</enableGrouping>\r\n";

			childXml += "<allowRootNodeDeletion>";
			childXml += this._AllowRootNodeDeletion.ToString();
			childXml += "</allowRootNodeDeletion>";

			childXml += "<groupLabelText>";
			childXml += XmlEscape(this._GroupLabelText.ToString());
			childXml += "</groupLabelText>\r\n";

			childXml += "<topDisplayText>";
			childXml += XmlEscape(this._TopDisplayText);
			childXml += "</topDisplayText>\r\n";

			childXml += "<readOnly>";
			childXml += this._ReadOnly.ToString();
			childXml += "</readOnly>\r\n";

			childXml += "<enableToolbarActionButton>";
			childXml += this._EnableToolbarActionButton.ToString();
			childXml += "</enableToolbarActionButton>\r\n";

			childXml += "<enableToolbarDeleteButton>";
			childXml += this._EnableToolbarDeleteButton.ToString();
			childXml += "</enableToolbarDeleteButton>\r\n";

			childXml += "<enableToolbarConditionMenu>";
			childXml += this._EnableToolbarConditionMenu.ToString();
			childXml += "</enableToolbarConditionMenu>\r\n";

			childXml += "<enableDragging>";
			childXml += this._EnableDragging.ToString();
			childXml += "</enableDragging>\r\n";

			childXml += "<showToolbarActionMenu>";
			childXml += this._ShowToolbarActionMenu.ToString();
			childXml += "</showToolbarActionMenu>\r\n";


			//Render action menu
			childXml += "<actionMenu>\r\n";

			childXml += "\t<actionMenuText>";
			childXml += XmlEscape(this._ActionMenuText);
			childXml += "</actionMenuText>\r\n";

			childXml += "\t<numberOfSearchSelectControls>";
			childXml += this._ActionRuleNodeNumberOfSearchSelectControls.ToString();
			childXml += "</numberOfSearchSelectControls>\r\n";

			childXml += "\t<ruleLabelText>";
			childXml += XmlEscape(this._ActionRuleLabelText.ToString());
			childXml += "</ruleLabelText>\r\n";
			
			childXml += "</actionMenu>\r\n";
			
			//Render condition menu
			childXml += "<conditionMenu>\r\n";

			childXml += "\t<conditionMenuText>";
			childXml += XmlEscape(this._ConditionMenuText);
			childXml += "</conditionMenuText>\r\n";

			childXml += "\t<options>\r\n";
			
			foreach(QueryBuilderControlCondition option in this.ConditionCollection)
			{
				childXml += "\t\t<option type=\"" + XmlEscape(option.Type) + "\">\r\n";

				childXml += "\t\t\t<menuText>" + XmlEscape(option.MenuText) + "</menuText>\r\n";
				childXml += "\t\t\t<ruleLabelText>" + XmlEscape(option.RuleLabelText) + "</ruleLabelText>\r\n";
				childXml += "\t\t\t<numberOfSearchSelectControls>" + option.NumberOfSearchSelectControls.ToString() + "</numberOfSearchSelectControls>\r\n";

				childXml += "\t\t\t<allowedChildTypes>\r\n";
				
				for(int nCounter = 0; nCounter < option.AllowedChildTypes.Count; nCounter++)
				{
					childXml += "\t\t\t\t<childType>";
					childXml += XmlEscape(option.AllowedChildTypes[nCounter].ToString());
					childXml += "</childType>\r\n";
				}
				
				childXml += "\t\t\t</allowedChildTypes>\r\n";

				childXml += "\t\t</option>\r\n";
			}

			childXml += "\t</options>\r\n";

			childXml += "</conditionMenu>\r\n";
				
			childXml += "<controls>\r\n";
			
			foreach(QueryBuilderControlRuleNode ruleNode in this.RuleNodes)
			{
				//start rule node input holder
				childXml += "<ruleNodeControlCollection nodeId=\"" + XmlEscape(ruleNode.ID.ToString()) + "\">\r\n";

				foreach(SearchSelectControl control in ruleNode.SearchSelectControls)
				{
					//start search select control input holder
					childXml += "<searchSelectControl id=\"" + XmlEscape(control.ID) + "\" ";
					childXml += "width=\"" + control.Width.ToString() + "\" ";
					
					if(control.DefaultText == null)
					{
						childXml += "defaultText=\"\" ";
					}
					else
					{
						childXml += "defaultText=\"" + XmlEscape(control.DefaultText.ToString()) + "\" ";
					}

					childXml += "showBrowseButton=\"" + control.ShowBrowseButton.ToString() + "\" ";
					childXml += "enableDynamicListFiltering=\"" + control.EnableDynamicListFiltering.ToString() + "\" ";
					childXml += "maxHeight=\"" + control.MaxHeight.ToString() + "\" ";
					childXml += "maxItemCount=\"" + control.MaxItemCount.ToString() + "\" ";
					childXml += "maxLength=\"" + control.MaxLength.ToString() + "\" ";
					childXml += "showDropDownArrow=\"" + control.ShowDropDownArrow.ToString() + "\" ";
					childXml += "clientSideOnBrowseButtonClick=\"" + XmlEscape(control.ClientSideOnBrowseButtonClick.ToString()) + "\" ";
					childXml += "mustMatch=\"" + control.MustMatch.ToString() + "\" ";

					if(control.ClientSideOnSelectionChange == null)
					{
						childXml += "clientSideOnSelectionChange=\"\" ";
					}
					else
					{
						childXml += "clientSideOnSelectionChange=\"" + XmlEscape(control.ClientSideOnSelectionChange.ToString()) + "\" ";
					}
					
					childXml += "searchTimeout=\"" + control.SearchTimeout.ToString() + "\">\r\n";

					childXml += control.GetItemXmlString(string.Empty);

					childXml += "</searchSelectControl>\r\n";
					//end search select control input holder
				}
				childXml += "</ruleNodeControlCollection>";
				//end rule node input holder
			}

			childXml+= "</controls>\r\n";
			childXml+= "<ruleNodes>\r\n";
				
			childXml+= "</ruleNodes>\r\n";

			childXml += "</queryBuilderControl>\r\n";

			return childXml;
		}

		private static string XmlEscape(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}
		#endregion
		
		#region 	ToXml and 	FromXml
		/// <summary>
		/// Gets the XML representation of the control's current state
		/// </summary>
		[
		Category("Brareza"),
		Description("Returns QueryBuilderControl's XML representation."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false),
		]
		public XmlDocument ToXml()
		{
			return this._asXML.Clone() as XmlDocument;
		}

		/// <summary>
		/// Sets the XML representation of the control's state
		/// </summary>
		/// <param name="xml">An XML representing the control's state</param>
		[
		Category("Brareza"),
		Description("Sets the QueryBuilderControl's XML representation."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public void FromXml(XmlDocument xml)
		{
			this._asXML = xml;			
			LoadSavedState();
		}
		#endregion

		#region RuleNodes

		/// <summary>
		/// A collection containing all rule nodes in the QueryBuilderControl
		/// </summary>
		[
		Category("Brareza"),
		Description("Returns a collection of QueryBuilderControlRuleNodes."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public QueryBuilderControlRuleNodeCollection RuleNodes
		{
			get
			{
				return this.RuleNodeCollection;
			}
		}

		/// <summary>
		/// A collection containing all rule nodes in the QueryBuilderControl
		/// </summary>
		[
		Category("Brareza"),
		Description("Returns a collection of ComponentArt TreeView nodes."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public ComponentArt.Web.UI.TreeViewNodeCollection TreeViewNodes
		{
			get
			{
				return this.TVControl.Nodes;
			}
		}

		/// <summary>
		/// Gets the tree view nodes as a list.
		/// </summary>
		public IList<ITreeViewNode> TreeViewControlNodes
		{
			get
			{
				return TreeViewControl.generateNodesList(this.TVControl.Nodes);
			}
		}
		#endregion

		#region Conditions

		/// <summary>
		/// A collection containing all QueryBuilderControlConditions in the QueryBuilderControl
		/// </summary>
		[
		Category("Brareza"),
		Description("Returns a collection of QueryBuilderControlConditions."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public QueryBuilderControlConditionCollection Conditions
		{
			get
			{
				return this.ConditionCollection;
			}
			set
			{
				this.ConditionCollection = value;
			}
		}
		#endregion	

		#region IsCallback

		/// <summary>
		/// Returns false if the control is in a callback.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets a value indicating whether QueryBuilderControl is in a callback."),
		Bindable(true),
		DefaultValue("false"),
		Localizable(false)
		]
		public bool IsCallback
		{
			get
			{
				return _IsCallback;
			}
		}
		#endregion

		#region InitialRuleLabelText

		/// <summary>
		/// Gets or sets the initial rule label text.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets the initial rule text value."),
		Bindable(true),
		DefaultValue("If:"),
		Localizable(false)
		]
		public string InitialRuleLabelText
		{
			get
			{
				return this._InitialRuleLabelText;
			}
			set
			{
				this._InitialRuleLabelText = value;
			}
		}
		#endregion

		#region InitialRuleType

		/// <summary>
		/// Gets or sets the initial rule type
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets the initial rule type"),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public string InitialRuleType
		{
			get
			{
				return this._InitialRuleType;
			}
			set
			{
				this._InitialRuleType = value;
			}
		}
		#endregion

		#region EnableGrouping

		/// <summary>
		/// Gets or sets a value indicating whether the QueryBuilderControl enables grouping of rule nodes.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets a value indicating whether the QueryBuilderControl enables grouping of rule nodes."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool EnableGrouping
		{
			get
			{
				return this._EnableGrouping;
			}
			set
			{
				this._EnableGrouping = value;
			}
		}
		#endregion

		#region AllowRootNodeDeletion

		/// <summary>
		/// Gets or sets a value indicating whether the QueryBuilderControl allows root node deletion.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets a value indicating whether the QueryBuilderControl allows root node deletion."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool AllowRootNodeDeletion
		{
			get
			{
				return this._AllowRootNodeDeletion;
			}
			set
			{
				this._AllowRootNodeDeletion = value;
			}
		}
		#endregion

		#region TopDisplayText

		/// <summary>
		/// Gets or sets the displayed text at the top of the control.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or sets the default text on top of the QueryBuilderControl. Above the toolbar."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public string TopDisplayText
		{
			get
			{
				return this._TopDisplayText;
			}
			set
			{
				this._TopDisplayText = value;
			}
		}
		#endregion

		#region ReadOnly

		/// <summary>
		/// Gets or sets a value indicating whether the control is read-only.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the ReadOnly property for the QueryBuilderControl. Defaults to false."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool ReadOnly
		{
			get
			{
				return this._ReadOnly;
			}
			set
			{
				this._ReadOnly = value;
			}
		}
		#endregion

		#region Enabled

		/// <summary>
		/// Gets or sets a value indicating whether the control is enabled.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the Enabled property for the QueryBuilderControl. Defaults to true."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public override bool Enabled
		{
			get
			{
				return !this.ReadOnly;
			}
			set
			{
				this.ReadOnly = !value;
			}
		}
		#endregion

		#region EnableToolbarActionButton

		/// <summary>
		/// Gets or sets a value indicating whether the control's action menu button is enabled.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets a read only look and feel for the action button on the toolbar of the QueryBuilderControl. Defaults to false."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool EnableToolbarActionButton
		{
			get
			{
				return this._EnableToolbarActionButton;
			}
			set
			{
				this._EnableToolbarActionButton = value;
			}
		}
		#endregion

		#region EnableToolbarDeleteButton

		/// <summary>
		/// Gets or sets a value indicating whether the control's delete button is enabled.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets a read only look and feel for the delete button on the toolbar of the QueryBuilderControl. Defaults to true."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool EnableToolbarDeleteButton
		{
			get
			{
				return this._EnableToolbarDeleteButton;
			}
			set
			{
				this._EnableToolbarDeleteButton = value;
			}
		}
		#endregion

		#region EnableToolbarConditionMenu

		/// <summary>
		/// Gets or sets a value indicating whether the control's add condition button is enabled.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets a read only look and feel for the add condition button on the toolbar of the QueryBuilderControl. Defaults to true."),
		Bindable(true),
		DefaultValue(true),
		Localizable(false)
		]
		public bool EnableToolbarConditionMenu
		{
			get
			{
				return this._EnableToolbarConditionMenu;
			}
			set
			{
				this._EnableToolbarConditionMenu = value;
			}
		}
		#endregion

		#region EnableDragging

		/// <summary>
		/// Gets or sets a value indicating whether the control's rule nodes are enabled for drag and drop use.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the drag and drop feature for rule nodes. Defaults to true."),
		Bindable(true),
		DefaultValue(true),
		Localizable(false)
		]
		public bool EnableDragging
		{
			get
			{
				return this._EnableDragging;
			}
			set
			{
				this._EnableDragging = value;
			}
		}
		#endregion

		#region ShowToolbarActionMenu
		
		/// <summary>
		/// Gets or sets a value indicating whether the action button on the toolbar is visable, applies only when true.
		/// </summary>
		[
		Category("Brareza"),
		Description("Shows or hides the action button on the toolbar of the QueryBuilderControl. Defaults to false."),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public bool ShowToolbarActionMenu
		{
			get
			{
				return this._ShowToolbarActionMenu;
			}
			set
			{
				this._ShowToolbarActionMenu = value;
			}
		}
		#endregion

		#region ActionMenuText

		/// <summary>
		/// Gets or sets the action button text. Used return to the server in the actionMenu buttons "text" element.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the text used for the add action toolbar button. Defaults to 'Add Action'."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public string ActionMenuText
		{
			get
			{
				return this._ActionMenuText;
			}
			set
			{
				this._ActionMenuText = value;
			}
		}
		#endregion

		#region ActionRuleNodeNumberOfSearchSelectControls

		/// <summary>
		/// Gets or sets the number of search select controls for action rule nodes.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the number of SearchSelectControls for an action rule node. Defaults to number the number 2."),
		Bindable(true),
		DefaultValue(2),
		Localizable(false)
		]
		public int ActionRuleNodeNumberOfSearchSelectControls
		{
			get
			{
				return this._ActionRuleNodeNumberOfSearchSelectControls;
			}
			set
			{
				this._ActionRuleNodeNumberOfSearchSelectControls = value;
			}
		}
		#endregion

		#region ActionRuleLabelText

		/// <summary>
		/// Gets or sets the action's rule label text.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the text for the action rule node. Defaults to 'Action'."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public string ActionRuleLabelText
		{
			get
			{
				return this._ActionRuleLabelText;
			}
			set
			{
				this._ActionRuleLabelText = value;
			}
		}
		#endregion

		#region GroupLabelText
		
		/// <summary>
		/// Gets or sets the grouping rule node's text.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the text for a grouping rule node. Defaults to 'Nested Group'"),
		Bindable(true),
		DefaultValue(false),
		Localizable(false)
		]
		public string GroupLabelText
		{
			get
			{
				return this._GroupLabelText;
			}
			set
			{
				this._GroupLabelText = value;
			}
		}
		#endregion

		#region ConditionMenuText
		
		/// <summary>
		/// Gets or sets the text in the condition toolbar menu button.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets or Sets the text for the add condition menu button on the toolbar. Defaults to 'Add Condition'."),
		Bindable(true),
		DefaultValue(""),
		Localizable(false)
		]
		public string ConditionMenuText
		{
			get
			{
				return this._ConditionMenuText;
			}
			set
			{
				this._ConditionMenuText = value;
			}
		}
		#endregion

		#region TVControl
		/// <summary>
		/// Initializes and gets the ComponentArt.Web.UI.TreeView property, treeview
		/// </summary>
		protected ComponentArt.Web.UI.TreeView TVControl
		{
			get
			{
				if (treeView == null)
				{
					treeView = new ComponentArt.Web.UI.TreeView();
					treeView = new ComponentArt.Web.UI.TreeView();
					treeView.ID = "TreeView";
					treeView.HoverNodeCssClass = "HoverTreeNode";
					treeView.NodeCssClass = "TreeNode";
					treeView.Style["min-height"] = "100px";
					treeView.Width = new Unit("100%");
					treeView.CollapseImageUrl = ResourceDealer.GetResourceLink("exp.gif", "TreeViewControl");		
					treeView.ExpandImageUrl = ResourceDealer.GetResourceLink("col.gif", "TreeViewControl");
					treeView.SelectedNodeCssClass = "SelectedTreeNode";
					treeView.KeyboardEnabled = true;

					if(this._ReadOnly == true)
					{
						treeView.Enabled = false;
					}
					else
					{
						treeView.Enabled = true;
					}

					treeView.DragAndDropEnabled = this._EnableDragging;
					//This is done so that we can easily set the treeview control ID
					//to the ClientID during the CreateChildControls()
					treeView.EnableViewState = false;
					
					//Do not collapse a node when its selected
					treeView.CollapseNodeOnSelect = false; 

					//these next lines are for making the control look nice and putting the lines in the tree view nodes to group child nodes.
					treeView.ShowLines = true;
					//Set image folder for Component Art assets
					TVControl.LineImagesFolderUrl = "awc.axd?Version=" + ResourceDealer.AssemblyVersion  + "&d=QueryBuilderControl&r=";
					//Set dimensions of Component Art line image assets
					TVControl.LineImageHeight = 28;
					TVControl.LineImageWidth = 28;
					//Setup Client Side Events..
					treeView.ClientEvents.NodeSelect = new ComponentArt.Web.UI.ClientEvent("function (sender, eventArgs) {" + ClientID + ".onNodeSelect(sender, eventArgs);}");
					treeView.ClientEvents.NodeBeforeMove = new ComponentArt.Web.UI.ClientEvent("function (sender, eventArgs) {" + ClientID + ".onNodeBeforeMove(sender, eventArgs);}");
					treeView.ClientEvents.NodeMove = new ComponentArt.Web.UI.ClientEvent("function (sender, eventArgs) {" + ClientID + ".onNodeMove(sender, eventArgs);}");

				}
				return treeView;
			}
		}
		#endregion
	}
}
