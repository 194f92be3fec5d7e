/*
 * Composes a toolbar, an expandable section, a grid and an optional context menu inside one div.
 * The Include* flags decide which parts stay in the control tree at PreRender. CreateChildControls
 * adds the toolbar, section, hidden state field and grid unconditionally. OnPreRender removes the
 * parts that are not included, adds the context menu only when requested, and publishes client
 * object settings through ScriptManager. The section's shown/hidden state round-trips through a
 * hidden field, so a client-side toggle survives a postback.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	[Guid("345261E6-1146-41ce-92B3-4FFAC2F9966C")]
	[ToolboxData("<{0}:SimpleGridWrapperControl runat=server></{0}:SimpleGridWrapperControl>")]
	[ToolboxBitmap(typeof(SimpleGridWrapperControl), "SimpleGridWrapperControl.SimpleGridWrapperControl.bmp")]
	[Designer(typeof(SimpleGridWrapperControlDesigner))]
	[RenderCssAndJSFiles(false, false)]
	public class SimpleGridWrapperControl : BrarezaCompositeControl, INamingContainer
	{
		private ToolbarControl _Toolbar = new ToolbarControl();
		private ExpandableSectionControl _ExpandableSection = new ExpandableSectionControl();
		private MenuControl _ContextMenu = new MenuControl();
		private SimpleGridControl _Grid = new SimpleGridControl(); 
		private HiddenField _ExpandableSectionStateHiddenField = new HiddenField();
		private bool _IncludeToolbar;
		private bool _IncludeExpandableSection;
		private bool _IncludeContextMenu;
		private bool _ShowExpandableSection;

		public SimpleGridWrapperControl()
		{
			// Both flags are set because OnPreRender registers child client objects and settings
			// through this.ScriptManager.
			EnableScriptManager = true;
			EnableClientSideObject = true;
		}

		[Browsable(true)]
		[Category("Brareza")]
		[DefaultValue(false)]
		[Description("Determines whether or not the ExpandableSection will be shown. ")]
		public bool ShowExpandableSection
		{
			get{return _ShowExpandableSection;}
			set
			{
				_ShowExpandableSection = value;
				if (_ShowExpandableSection)
				{
					IncludeExpandableSection = true;
				}
				// Keeps the hidden field in step with the property, so the next postback restores
				// the same state. Setting true also turns IncludeExpandableSection on, but setting
				// false leaves it as it was.
				_ExpandableSectionStateHiddenField.Value = (value)? "shown" : "hidden";
			}
		}
		[Browsable(true)]
		[Category("Brareza")]
		[DefaultValue(false)]
		[Description("Determines whether the SimpleGridWrapperControl should include a ToolbarControl.")]
		public bool IncludeToolbar
		{
			get{return _IncludeToolbar;}
			set{_IncludeToolbar = value;}
		}

		[Browsable(true)]
		[Category("Brareza")]
		[DefaultValue(false)]
		[Description("Determines whether the SimpleGridWrapperControl should include an ExpandableSectionControl.")]
		public bool IncludeExpandableSection
		{
			get{return _IncludeExpandableSection;}
			set{_IncludeExpandableSection = value;}
		}

		[Browsable(true)]
		[Category("Brareza")]
		[DefaultValue(false)]
		[Description("Determines whether the SimpleGridWrapperControl should include a MenuControl for use as a context menu.")]
		public bool IncludeContextMenu
		{
			get{return _IncludeContextMenu;}
			set{_IncludeContextMenu = value;}
		}


		[Browsable(false)]
		[Category("Brareza")]
		[Description("This property gives a reference to the ToolbarControl contained in the SimpleGridWrapperControl.")]
		public ToolbarControl Toolbar
		{
			get{return _Toolbar;}
		}

		[Browsable(false)]
		[Category("Brareza")]
		[Description("This property gives a reference to the MenuControl contained in the SimpleGridWrapperControl.")]
		public MenuControl ContextMenu
		{
			get{return _ContextMenu;}
		}

		[Browsable(false)]
		[Category("Brareza")]
		[Description("This property gives a reference to the ExpandableSectionControl contained in the SimpleGridWrapperControl.")]
		public ExpandableSectionControl ExpandableSection
		{
			get{return _ExpandableSection;}
		}

		[Browsable(false)]
		[Category("Brareza")]
		[Description("This property gives access to the SimpleGridControl contained in the SimpleGridWrapperControl.")]
		public SimpleGridControl Grid
		{
			get{return _Grid;}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// The context menu is configured here but only added to Controls in OnPreRender when
			// IncludeContextMenu is true.
			_ContextMenu.MenuType = MenuControlType.OpenWithScript;
			_ContextMenu.Orientation = MenuOrientation.Vertical;
			_ContextMenu.ID = "ContextMenu";
			
			_Toolbar.ID = "Toolbar";
			this.Controls.Add(_Toolbar);
			
			_ExpandableSection.ID = "ExpandableSection";
			this.Controls.Add(_ExpandableSection);
			
			_ExpandableSectionStateHiddenField.ID = "ExpandableSectionStateHiddenField";
			this.Controls.Add(_ExpandableSectionStateHiddenField);
			
			_Grid.ID = "SimpleGrid";
			this.Controls.Add(_Grid);
		}
		

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// The wrapper script is written before the div's begin tag.
			ScriptWriter.WriteJS(typeof(SimpleGridControl), writer, "SimpleGridWrapperControl.js", this.Page);
			base.RenderBeginTag(writer);
		}


		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			if (Page.IsPostBack)
			{
				// On postback the hidden field holds the value posted by the client, so this
				// re-applies the state through the setter. Any value other than "shown" counts as
				// hidden.
				if (_ExpandableSectionStateHiddenField.Value == "shown")
				{
					ShowExpandableSection = true;
				}
				else
				{
					ShowExpandableSection = false;
				}
			}

			if (IncludeContextMenu)
			{
				this.Controls.Add(_ContextMenu);
				// The grid's client row context menu is pointed at ShowContextMenu on this
				// control's client object, named by its ClientID.
				Grid.ClientSideOnRowContextMenu = this.ClientID + ".ShowContextMenu";
				this.ScriptManager.ClientObjects.AddControl("contextMenu",_ContextMenu,ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.ScriptManager.ClientObjects.AddControl("grid", _Grid, ScriptManager.ClientObject.ServerControlType.ClientObject);
			}
			
			// Sent as a lowercase JavaScript boolean literal, "true" or "false".
			this.ScriptManager.ClientObjects.ModifyClientObject("IncludeExpandableSection",this.IncludeExpandableSection.ToString().ToLower());
			
			if (IncludeExpandableSection == false)
			{
				// Removed rather than hidden, so the section does not render at all. The hidden
				// state field stays in the tree either way.
				this.Controls.Remove(_ExpandableSection);
			}
			else
			{
				if (ShowExpandableSection)
				{
					// An included section always renders, and ShowExpandableSection only switches
					// its CSS display between block and none.
					_ExpandableSection.Style.Add("display", "block");			
				}
				else
				{
					_ExpandableSection.Style.Add("display", "none");
				}
				// String settings are wrapped in single quotes so they appear as JavaScript string
				// literals. The section's div id is its ClientID plus "_dom".
				this.ScriptManager.ClientObjects.ModifyClientObject("ExpandableSectionStateHiddenFieldId","'" + _ExpandableSectionStateHiddenField.ClientID + "'");
				this.ScriptManager.ClientObjects.AddControl("expandableSection",_ExpandableSection,ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.ScriptManager.ClientObjects.ModifyClientObject("expandableSectionDivId","'" + _ExpandableSection.ClientID + "_dom'");
			}
			
			if (this.IncludeToolbar == false)
			{
				this.Controls.Remove(_Toolbar);
			}
			
		}

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}
	}
}
