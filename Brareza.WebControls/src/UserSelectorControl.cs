using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;

using Brareza.WebControls;

namespace Brareza.WebControls
{
	#region UserSelectorControl

	/// <summary>
	/// This control displays the user selector control.
	/// </summary>
	[Guid("491BD835-79E6-494d-85AD-EBE2D2C5F8D9")]
	[ToolboxData("<{0}:UserSelectorControl runat=server></{0}:UserSelectorControl>")]
	[System.Drawing.ToolboxBitmap(typeof(SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp")]
	[Designer(typeof(UserSelectorControlDesigner)), RenderCssAndJSFiles(true, true)]
	public class UserSelectorControl : SelectorControlBase
	{
		/// <summary>
		/// GetCurrentMethod here is the constructor, so ReflectedType is UserSelectorControl and
		/// strings come from resources named after that type. GetString returns null for a missing
		/// key.
		/// </summary>
		private ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

		#region Methods

		/// <summary>
		/// Overridden initialization method call.
		/// Reads properties before Render is called.
		/// </summary>
		/// <param name="e">Event arguments</param>
		override protected void OnInit(EventArgs e)
		{
			// Setup control specific values
			this.Title = rm.GetString("SelectUsers");
            
			// Every value here is set before base.OnInit runs at the end, so the base
			// initialization sees them.
			this.GridColumnNames.Add(rm.GetString("UserName"));
			this.GridColumnNames.Add(rm.GetString("RealName"));

			// Uses the same UserName string as the first grid column.
			this.PicklistColumnName = rm.GetString("UserName");

			// Assign to JavaScriptObjectName...
			this.ScriptManager.ClientObjects.ExecuteScript("window.selectorControl = #thisObj;");

			// Assign text template values from inherited abstract implementation
			this.ResourceType					= rm.GetString("users");
			// The singular form, used alongside the plural ResourceType in the text templates.
			this.ResourceTypeSingle				= rm.GetString("user");
			this.AvailableResourceTypeText		= rm.GetString("availResType");
			this.SelectedResourceTypeText		= rm.GetString("selectedResType");
			this.NoResourceTypeFoundText		= rm.GetString("NoResTypeFound");
			this.NoResourceTypeSelectedText		= rm.GetString("NoResTypeSelected");

			// Call OnInit for parent classes
			base.OnInit(e);
		}

		#endregion
	}

	#endregion
}
