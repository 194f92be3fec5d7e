/*
 * A computer-picking variant of SelectorControlBase that does all its setup in OnInit. It fills
 * the title, texts and column headers from localized resources and turns on the picklist, counts,
 * open/save and folder features. It also fixes the IDs of its two grids and publishes its client
 * object globally, then lets the base initialize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.UI;


namespace Brareza.WebControls
{
	/// <summary>
	/// A UI element that allows the user to select a set of computers to be used in an operation.
	/// </summary>
	[DefaultProperty("Name")]
	[ToolboxData("<{0}:ComputerSelectorControl runat=server></{0}:ComputerSelectorControl>")]
	[Guid("693BF088-F21B-44f0-B32D-7C7D4C48F9F7")]
	[Designer(typeof(ComputerSelectorControlDesigner))]
	[ToolboxBitmap(typeof(SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp"), RenderCssAndJSFiles(false, true)]
	public class ComputerSelectorControl : 
		SelectorControlBase
	{		
		/// <summary>
		/// The field initializer runs during construction, so the reflected type is
		/// ComputerSelectorControl and every string is read from the resources named after that
		/// type.
		/// </summary>
		ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

		public ComputerSelectorControl() 
		{
		}

		protected override void OnInit(EventArgs e)
		{
			// Every value below is assigned before base.OnInit, so the base class already sees it
			// when its own initialization runs.
			this.Title = rm.GetString("SelectComputers");
			this.UsePicklist = true;

			this.ResourceType = rm.GetString("computers");
			this.AvailableResourceTypeText = rm.GetString("availResType");
			this.SelectedResourceTypeText = rm.GetString("selectedResType");
			this.NoResourceTypeFoundText = rm.GetString("NoResTypeFound");
			this.NoResourceTypeSelectedText = rm.GetString("NoResTypeSelected");
			this.SelectText = rm.GetString("SelectAGroup");

			this.EnableSelectedCount = true;
			this.EnableOutOfWording = true;

			this.DisableBackground = true;

			this.grid.FillContainer = true;
			this.picklist.FillContainer = true;
			this.grid.ID = "computerSelectorGrid";
			this.picklist.ID = "picklistGrid";

			// Three grid columns are added in order; the picklist reuses the same ComputerName
			// string as its single column.
			this.GridColumnNames.Add(rm.GetString("ComputerName"));
			this.GridColumnNames.Add(rm.GetString("Domain"));
			this.GridColumnNames.Add(rm.GetString("IPAddress"));
			this.PicklistColumnName = rm.GetString("ComputerName");

			this.EnableOpenSave = true;
			this.EnableFolderDropDown = true;

			this.ScriptManager.ClientObjects.ExecuteScript("window.selectorControl = #thisObj;");

			base.OnInit (e);
		}
	}
}
