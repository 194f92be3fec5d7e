/*
 * Callback control that adds nothing to BaseCallbackControl; its only member is a parameterless
 * constructor that calls the base constructor.
 */
namespace Brareza.TaskManagement.UI.ParamControls
{
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using Brareza.TaskManagement.UI.Controls;
    using Brareza.NS;

    public class ComputerPickerComputerCapableControl : BaseCallbackControl
	{
        public ComputerPickerComputerCapableControl()
            : base()
		{
		}
    }
}
