using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design.WebControls;
using System.Web.UI.Design;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Resources;
using System.Reflection;
using System.Collections.Generic;
using ComponentArt.Web.UI;
using System.Runtime.InteropServices;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	/// A container that contains sections that stack vertically. At any given time
	/// a section can be in one of two modes, collapsed or expanded.
	/// </summary>
	[Brareza.WebControls.RenderCssAndJSFiles(false, true)]
	[ParseChildren(false), 
	ControlBuilder(typeof(BrarezaCompositeControlBuilder)),
	Guid("626AD67B-4E36-4f2d-815C-A77DEF16F78C"),
	PersistChildren(true), 
	DefaultProperty("Text"),
	Designer(typeof(AccordionControlDesigner)),
	ToolboxData("<{0}:AccordionControl runat=\"server\" width=\"100%\"></{0}:AccordionControl>")
	]
	[ToolboxBitmap(typeof(AccordionControl), "AccordionControl.AccordionControl.bmp")]
	public class AccordionControl : BrarezaCompositeControl
	{
		private bool _AllowAllToClose;
		private SpacingModes _SpacingMode;
		private IList<ExpandableSectionControl> sections = new List<ExpandableSectionControl>();
		private IList<bool> sectionsExpanded = new List<bool>();
		private static readonly System.Random idRandom = new System.Random();
		
		public AccordionControl()
		{
			// The ID is five digits taken from a random number shared by all instances,
			// padded with leading zeros.
			lock (idRandom)
			{
				this.ID = "ac" + idRandom.Next(100000).ToString("D5");
			}
			this.EnableScriptManager = true;
		}

		/// <summary>
		/// Gets or sets whether all of the contained sections can appear collapsed at the same time.
		/// </summary>
		[Category("Brareza"), 
		Bindable(true), 
		Localizable(false), 
		DefaultValue(""), 
		Description("Gets or sets whether all of the contained sections can appear collapsed at the same time.")
		]
		public bool AllowAllToClose
		{
			get
			{
				return _AllowAllToClose;
			}
			set
			{
				_AllowAllToClose = value;
			}
		}

		/// <summary>
		/// Gets or sets the spacing mode of the control. The spacing between sections.
		/// </summary>
		[Category("Brareza"),
		Bindable(true),
		Localizable(false),
		DefaultValue(""),
		Description("Gets or sets the spacing mode of the control. The spacing between sections.")
		]
		public SpacingModes SpacingMode
		{
			get
			{
				return _SpacingMode;
			}
			set
			{
				_SpacingMode = value;
			}
		}

		public IList<ExpandableSectionControl> Controls
		{
			get
			{
				return sections;
			}
		}
			

		/// <summary>
		/// Runs in both OnLoad and OnPreRender; the Contains check keeps a section from being added
		/// twice, but the padding style is written again on each pass.
		/// </summary>
		private void AddSections()
		{
			// Loop through the collection of contained sections
			int i = 0;
			int c = sections.Count;
			for(i = 0; i < c; i ++)
			{
				// Initially all sections have a 1 pixel margin below them
				if(!base.Controls.Contains(sections[i]))
				{
					sections[i].Style.Add(HtmlTextWriterStyle.MarginBottom,"1px");
					
					// Add each section to the control's Controls collection
					// This allows the control to automatically take care of rendering
					// the sections, as well as their child objects
					base.Controls.Add(sections[i]);
				}

				// Don't set padding for the first section
				if(i > 0)
				{
					if(_SpacingMode == AccordionControl.SpacingModes.Normal)
					{
						// Normally bordered control doesn't get extra padding
						sections[i].Style.Add(HtmlTextWriterStyle.PaddingTop,"1px");
					}
					else
					{
						//	7px of padding for spaced control
						sections[i].Style.Add(HtmlTextWriterStyle.PaddingTop,"7px");
					}
				}
			}
		}


		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				AddSections();
				base.OnLoad(e);
			}
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			AddSections();
			base.OnPreRender(e);
		}

		/// <summary>
		/// Fails on an empty accordion, because the client init needs a section to start with.
		/// </summary>
		public override void RenderBeginTag (HtmlTextWriter writer) 
		{
			// Throw an exception if there are no controls in this control
			if(sections.Count == 0)
			{
				throw new Exception("AccordionControl: You must add at least one ExpandableSectionControl");						
			}

			ExpandableSectionControl initialSection = sections[0];
			int headerHeight = 0;
			bool expandedFlag = false;
			int i = 0;
			int count = sections.Count;
			// headersHeight is 26 per bar plus the gaps; three Spaced sections give 3*26 + 2*7 =
			// 92 pixels.
			for(i = 0; i < count; i++)
			{
				// 26 pixels is the height of a section bar
				headerHeight += 26;
				if(i > 0)
				{
					if(this._SpacingMode == AccordionControl.SpacingModes.Normal)
					{
						headerHeight += 1;
					}
					else
					{
						// Spaced
						headerHeight += 7;
					}
				}

				// Keep track of adding by reference in the client object
				this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.sectionArray.push(" + sections[i].ClientID + ")");
				
				// Keep track of the first "expanded" section so we can
				// initialize the display properly
				if(sections[i].Expanded == true && !expandedFlag)
				{
					initialSection = sections[i];
					expandedFlag = true;
				}
			}

			// The lowercase is needed because the value is emitted as a script literal
			// ("true"/"false").
			this.ScriptManager.ClientObjects.ModifyClientObject("allowAllToClose", AllowAllToClose.ToString().ToLower());

			this.ScriptManager.ClientObjects.ModifyClientObject("headersHeight", headerHeight.ToString());
			
			// Must follow the sectionArray pushes above, since delayedInit works over the sections
			// already in the array.
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.delayedInit(" + initialSection.ClientID + ")");

			this.ScriptManager.ClientEvents.Add("window", "resize", "#thisObj.resizeListener()");

			base.RenderBeginTag (writer);
		}
		
		
		protected override System.Web.UI.HtmlTextWriterTag TagKey
		{
			get
			{
				// Make the div fill the page height
				// Place a hard coded height value on this control for IE. IE
				// is incapable of rendering the control properly if the control
				// is set to have a height of 100% with no explicit height...
				this.Style.Add(HtmlTextWriterStyle.Height,"100%");
				// the div is the outer container tag
				return HtmlTextWriterTag.Div;
			}
		}
	

		/// <summary>
		/// Keeps track of sections added independent of whether or not they are added
		/// to the Controls collection
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			// Not used by this method.
			ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

			if(obj is ExpandableSectionControl)
			{				
				((ExpandableSectionControl)obj).Style.Add(HtmlTextWriterStyle.MarginBottom,"1px");
				sections.Add((ExpandableSectionControl)obj);
				base.AddParsedSubObject (obj);
			}
			else if(obj is ExpandableStatusControl)
			{
				((ExpandableStatusControl)obj).Style.Add(HtmlTextWriterStyle.MarginBottom,"1px");
				// A status control is stored in the section list through a cast to
				// ExpandableSectionControl.
				sections.Add((ExpandableSectionControl)(ExpandableStatusControl)obj);
				base.AddParsedSubObject (obj);
			}
			else
			{
				// Any other parsed child, literal markup included, aborts page parsing.
				throw new ArgumentException("AccordionControl requires at least one ExpandableSectionControl or ExpandableStatusControl.");
			}
		}
		
		public enum SpacingModes {Normal, Spaced};
	}
}
