using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Base of the page dirty controls; DirtyFunctionName is the client call that marks the page dirty.
	/// </summary>
	public abstract class BasePageDirtyControl : WebControl
	{
		public const string DirtyFunctionName = "PageDirtyCtrl_SetDirty(true);";
	}
}
