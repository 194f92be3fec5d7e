/*
 * Configures the shared selector base as a resource picker. OnInit fills the title and labels from
 * the assembly's resources and turns on the picklist, the selected count, open/save and the folder
 * drop-down. It gives the grid and picklist fixed IDs and a Name column, and exposes the client
 * object as window.selectorControl. Only then does it hand off to the base initialization.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Resources;
using Brareza.WebControls.Secure;
using Brareza.Common;

namespace Brareza.WebControls
{
	/// <summary>
	/// Selector control for Resources.
	/// </summary>
	[System.Runtime.InteropServices.Guid("C05DD578-0829-43fa-AC2E-936961F8FC94")]
	[Designer(typeof(ResourceSelectorControlDesigner))]
	[RenderCssAndJSFiles(false, true)]
	[ToolboxData("<{0}:ResourceSelectorControl runat=server></{0}:ResourceSelectorControl>")]
	[ToolboxBitmap(typeof(Brareza.WebControls.SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp")]
	public class ResourceSelectorControl : Brareza.WebControls.SelectorControlBase
	{
		/// <summary>
		/// GetCurrentMethod is the constructor running this field initializer, so ReflectedType is
		/// this class and resources are looked up under its full type name in its assembly.
		/// GetString returns null for a missing key.
		/// </summary>
		private ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

		public ResourceSelectorControl()
		{
		}

		protected override void OnInit(EventArgs e)
		{
			this.Title = this.rm.GetString("SelectResources");
			this.UsePicklist = true;
			this.ResourceType = this.rm.GetString("resources");
			this.ResourceTypeSingle = this.rm.GetString("resource");
			this.AvailableResourceTypeText = this.rm.GetString("availResType");
			this.SelectedResourceTypeText = this.rm.GetString("selectedResType");
			this.NoResourceTypeFoundText = this.rm.GetString("NoResTypeFound");
			this.NoResourceTypeSelectedText = this.rm.GetString("NoResTypeSelected");
			this.SelectText = this.rm.GetString("SelectAGroup");
			this.EnableSelectedCount = true;
			this.EnableOutOfWording = true;
			this.selectorWindow.DisableBackground = true;
			this.EnableOpenSave = true;
			this.EnableFolderDropDown = true;
			this.grid.FillContainer = true;
			this.picklist.FillContainer = true;

			this.grid.ID = "resourceSelectorGrid";
			this.picklist.ID = "resourcePicklistGrid";
			this.GridColumnNames.Add(this.rm.GetString("Name"));
			this.PicklistColumnName = this.rm.GetString("Name");

			// Gives page script one global name through which it reaches this control's client
			// object.
			this.ScriptManager.ClientObjects.ExecuteScript( "window.selectorControl = #thisObj;");

			base.OnInit(e);
		}
	}
}
