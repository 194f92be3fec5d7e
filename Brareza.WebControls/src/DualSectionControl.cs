/*
 * Lays out exactly two expandable section controls inside a full-height div and hands them to
 * client script. Markup children arrive through AddParsedSubObject, which accepts only
 * ExpandableSectionControl or ExpandableStatusControl objects into the private sections list. The
 * public Controls property exposes that list rather than the real control tree. AddSections copies
 * any missing entries into the tree during both load and prerender. At render the two sections are
 * registered as client objects section1 and section2, a header height is passed to the script,
 * delayed initialisation is queued, and a window resize listener is attached.
 */
namespace Brareza.WebControls
{
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Web.UI.HtmlControls;

using Brareza.Profiling.CodeProfiling;

	/// <summary>
	/// Summary description for DualSectionControl.
	/// </summary>
	[ControlBuilder( typeof( BrarezaCompositeControlBuilder ) )]
	[DefaultProperty( "Text" )]
	[Guid( "78D5D7F2-717D-4090-BB2D-CC3D84ED3528" )]
	[RenderCssAndJSFiles( false, true )]
	[Designer( typeof( DualSectionControlDesigner ) )]
	[ParseChildren( false )]
	[PersistChildren( true )]
	[ToolboxBitmap( typeof( DualSectionControl ), "DualSectionControl.DualSectionControl.bmp" )]
	[ToolboxData( "<{0}:DualSectionControl runat=\"server\" width=\"100%\"></{0}:DualSectionControl>" )]
	public class DualSectionControl : BrarezaCompositeControl
	{
		private IList<ExpandableSectionControl> sections = new List<ExpandableSectionControl>();
		private IList<bool> sectionsExpanded = new List<bool>();

		/// <summary>
		/// Constructor
		/// </summary>
		public DualSectionControl()
		{
			// The default ID is ds followed by the first five characters of a random number's
			// text. For example, Next() returning 1234567890 gives ds12345.
			ID = "ds" + new Random().Next().ToString().Substring( 0, 5 );
            EnableScriptManager = true;
		}

		/// <summary>
		/// This hides the base Controls, so code adding here only fills the sections list. Those
		/// sections reach the real control tree the next time AddSections runs.
		/// </summary>
		public new IList<ExpandableSectionControl> Controls
        {
			get
            {
				return sections;
            } // Get
        }

		private void AddSections()
		{
			foreach( ExpandableSectionControl c in sections)
            {
				// The Contains check lets AddSections run at both load and prerender without
				// adding a section to the tree twice.
				if (!base.Controls.Contains(c))
                {
					c.Style.Add( HtmlTextWriterStyle.MarginBottom, "3px" );
					base.Controls.Add( c );
				} // If
			} // For
        }

		protected override void OnLoad( EventArgs e )
		{
			using ( CodeProfiler cp = CodeProfiler.StartProfiling( GetType().FullName, "OnLoad" ) )
			{
				// Runs inside the profiler scope, so this work counts toward the measured OnLoad
				// time.
				AddSections();
				base.OnLoad( e );
			}
		}

		protected override void OnPreRender( EventArgs e )
		{
			// Runs again here to pick up sections added through Controls after OnLoad.
			AddSections();
			base.OnPreRender( e );
		}
	
		public override void RenderBeginTag( HtmlTextWriter writer )
        {
			const int headerHeight = 57;

            // Checked again at render because sections added through Controls skip the parse-time
            // limit, and too few sections can only be detected once parsing is over.
            if (sections.Count != 2)
            {
                throw new ArgumentException("DualSectionControl requires exactly two ExpandableSectionControls or ExpandableStatusControls.");
            } // If

			ScriptManager.ClientObjects.AddControl( "section1", sections[0], Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject );
			ScriptManager.ClientObjects.AddControl( "section2", sections[1], Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject );
			// The value is wrapped in quotes, so the client object receives the string "57" rather
			// than a number.
			ScriptManager.ClientObjects.ModifyClientObject( "headersHeight", "\"" + headerHeight + "\"" );

            ScriptManager.ClientObjects.ExecuteScript("#thisObj.delayedInit()");

		    ScriptManager.ClientEvents.Add("window", "resize",
		          "#thisObj.resizeEventListener()");
			base.RenderBeginTag( writer );
        }

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				// The getter itself adds height 100% to the style each time TagKey is read, before
				// returning the div tag.
				Style.Add( HtmlTextWriterStyle.Height, "100%" );
				return HtmlTextWriterTag.Div;
			}
		}

		protected override void AddParsedSubObject( object obj )
        {
			ResourceManager resources = new ResourceManager( MethodBase.GetCurrentMethod().ReflectedType );

			// Each accepted child gets a 3px bottom margin, is stored in sections and is passed to
			// the base parser. A third accepted child throws, as does any object of another type.
			if ( obj is ExpandableSectionControl )
			{
				( (ExpandableSectionControl)obj ).Style.Add( HtmlTextWriterStyle.MarginBottom, "3px" );
				sections.Add( (ExpandableSectionControl)obj );
				
				// Sanity Checking
				if ( sections.Count > 2 )
                {
					throw new ArgumentException( "DualSectionControl requires exactly two ExpandableSectionControls or ExpandableStatusControls." );
                } // If

				base.AddParsedSubObject( obj );
            } // If
			else if ( obj is ExpandableStatusControl )
			{
				( (ExpandableStatusControl)obj ).Style.Add( HtmlTextWriterStyle.MarginBottom, "3px" );
				sections.Add( (ExpandableStatusControl)obj );

				// Sanity Checking
				if ( sections.Count > 2 )
                {
                    throw new ArgumentException("DualSectionControl requires exactly two ExpandableSectionControls or ExpandableStatusControls.");
                }// If

				base.AddParsedSubObject( obj );
            } // If
            else
            {
                throw new ArgumentException("DualSectionControl requires exactly two ExpandableSectionControls or ExpandableStatusControls.");
            } // Else
        }
    }
}
