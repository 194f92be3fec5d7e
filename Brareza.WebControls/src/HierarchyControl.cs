/*
 * A ReadOnlyControl whose read-only state is decided by an IHierarchyProvider. During load it
 * requires a provider and, when the provider reports the hierarchy as managed, marks the page
 * read-only before the base load runs. Two older methods look controls up by ID and add them to or
 * remove them from ExcludedControls.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	/// A WebControl that displays Organizational Resource information and
	/// will switch from a read/write mode into a read only mode when an Organizational
	/// Resource is being viewed, rather than being edited.
	/// </summary>
	[Guid("EB1F710E-44B8-451a-BA65-B60E856E96A4"),
	DefaultProperty("ReadOnly"),
	Designer(typeof(HierarchyControlDesigner)),
	ToolboxData("<{0}:HierarchyControl runat=server></{0}:HierarchyControl>")]		
	[ToolboxBitmap(typeof(HierarchyControl), "ReadOnlyControl.ReadOnlyControl.bmp")]
	public class HierarchyControl : ReadOnlyControl
	{
		public IHierarchyProvider DataProvider;
		private Dictionary<string,string> mHierarcyEditableList = new Dictionary<string, string>();

		[Obsolete("This property has been obsoleted.  Use the ExcludedControls Add method directly. Obsoleted on 8/10/2007")]
		public void AddHierarchyEditableControlId(string Id)
		{
			// FindControl searches within this control's naming container; an ID that matches
			// nothing is silently ignored.
			System.Web.UI.Control ctrl = this.FindControl(Id);

			if (ctrl != null)
				this.ExcludedControls.Add(ctrl);
		}

		[Obsolete("This property has been obsoleted.  Use the ExcludedControls Remove method directly. Obsoleted on 8/10/2007")]
		public void RemoveHierarchyEditableControlId(string Id)
		{
			System.Web.UI.Control ctrl = this.FindControl(Id);

			if (ctrl != null)
				this.ExcludedControls.Remove(ctrl);
		}

		private string NormalizeId(string Id)
		{
			return Id.ToLower();
		}
		
		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// DataProvider is a public field that must be assigned before OnLoad; a null
				// provider stops the load with an exception.
				if(this.DataProvider == null)
				{
					throw new Exception("You must set the DataProvider property of the hierarchy control.");
				}
				else
				{
					bool isHierarchyManaged;

					// A nested profiling scope times the provider's IsHierarchyManaged read
					// separately from the whole OnLoad.
					using (CodeProfiler.StartProfiling(this.GetType().FullName, "IsHierarchyManaged"))
					{
						isHierarchyManaged = this.DataProvider.IsHierarchyManaged;
					}

					// This is set ahead of base.OnLoad so the base class's load sees the read-only
					// state; it is only ever set to true here, never reset.
					if(this.DataProvider.IsHierarchyManaged)
						this.PageIsReadOnly = true;
				}
				base.OnLoad(e);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		public override void RenderBeginTag (HtmlTextWriter writer) 
		{
			base.RenderBeginTag (writer);
		}
	}
}
