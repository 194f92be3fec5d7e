using System.Web.UI;

namespace Brareza.DotNetLib.UI.WebControls
{
    /// <summary>
    /// Tells its container whether the page was rendered before (a postback carrying this control's view state).
    /// </summary>
    public class InitializedViewControl : Control
    {
        public bool Initialized
        {
            get { return ViewState["Initialized"] != null; }
        }

        protected override object SaveViewState()
        {
            ViewState["Initialized"] = true;
            return base.SaveViewState();
        }
    }
}
