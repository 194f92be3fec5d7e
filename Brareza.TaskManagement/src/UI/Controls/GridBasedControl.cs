using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.UI.Controls;
using Brareza.DotNetLib;


using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.WebControls;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Base for controls that wrap one grid and toolbar; derived classes supply the data through
	/// GetDataProvider.
	/// </summary>
	[Guid("b7a7b71a-76fe-402e-8558-3f5001da845d")]
	public abstract class GridBasedControl : WebControl
	{
		#region public-members
		/// <summary>
		/// The BrarezaGridAndToolbarControl for this control.
		/// </summary>
		public GridAndToolbarControl GridAndToolbar
		{
			// Every grid accessor goes through here, so Grid, Toolbar and Options all force child
			// creation first.
			get { EnsureChildControls();
					return m_gridAndToolbar; }
		}

		/// <summary>
		/// The BrarezaGridControl that this control wraps. This is the same
		/// as calling this.GridAndToolbar.Grid.
		/// </summary>
		public BrarezaGridControl Grid
		{
			get	{ return GridAndToolbar.Grid; }
		}

		/// <summary>
		/// The toolbar associated with this grid. This is the same
		/// as calling this.GridAndToolbar.Toolbar.
		/// </summary>
		public ToolbarControl Toolbar
		{
			get	{ return GridAndToolbar.Toolbar; }
		}

		/// <summary>
		/// Options object for the grid.
		/// </summary>
		public BrarezaGridControlOptions Options
		{
			get { return Grid.Options; }
			set { Grid.Options = value; }
		}

		/// <summary>
		/// The template of a div containing a text label with an image on the left.
		/// Intended for Grid usage. Set this as the property of a column
		/// to get the special template.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Will be made static in a future release.")]
		public string IconAndTextTemplate
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return TemplateIconAndText; }
		}

		/// <summary>
		/// The template of a div containing a text label with two images on the left.
		/// Intended for Grid usage. Set this as the property of a column
		/// to get the special template.
		/// </summary>
		public virtual string TwoIconAndTextTemplate { get { return TemplateTwoIconAndText; } }

		/// <summary>
		/// The template for right-aligned simple data.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Will be made static in a future release.")]
		public string DefaultDataTemplate
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return TemplateDefaultData; }
		}
		#endregion public-members

		#region protected-members

		/// <summary>
		/// Tripled braces produce literal {0}, {1} placeholders in the output, which the grid fills
		/// per cell; the 20px and 42px offsets match the width of one or two icons.
		/// </summary>
		private const string TemplateIconAndText = @"<div style=""display:block; position: relative""><div class=""AGridTextAbs"" style=""padding-top: 0.1em; width: 20px""><img src=""{{{0}}}"" class=""AGridIcon"" /></div><div class=""AGridTextAbs"" style=""left: 20px;""><nobr>{{{1}}}</nobr></div></div>";
		private const string TemplateTwoIconAndText = @"<div style=""display:block; position: relative""><div class=""AGridTextAbs"" style=""width: 42px; padding-top: 0.1em;""><img src=""{{{0}}}"" class=""AGridIcon"" /><img src=""{{{1}}}"" class=""AGridIcon"" /></div><div class=""AGridTextAbs"" style=""left: 42px;""><nobr>{{{2}}}</nobr></div></div>";
		private const string TemplateDefaultData = @"<span class=""AGridText""><nobr>{{{0}}}</nobr></span>";
		protected GridAndToolbarControl m_gridAndToolbar = new GridAndToolbarControl();
		#endregion protected-members

		#region ctor
		protected GridBasedControl()
		{
		}
		#endregion ctor

		#region overriden functions

		protected abstract IGridDataTableProvider GetDataProvider();


		protected override void CreateChildControls()
		{
			// Every derived control gives its inner grid the same child ID, "m_grid";
			// INamingContainer parents keep these IDs apart.
			m_gridAndToolbar.ID = "m_grid";
			Controls.Add( m_gridAndToolbar );
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			// The provider is set late, in PreRender, so derived classes can use state set during
			// Load or events.
			Grid.DataProvider = GetDataProvider();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			RenderChildren( writer );
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Child controls are created by Load at the latest, so postback data and events reach
			// the grid.
			EnsureChildControls();
		}
		#endregion overriden functions
	}
}
