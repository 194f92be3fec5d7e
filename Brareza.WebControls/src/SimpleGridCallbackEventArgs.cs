using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Drawing.Design;
using System.Security.Cryptography;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using Microsoft.Win32;
using System.ComponentModel.Design;
using Brareza.Profiling;

using ComponentArt.Web.UI;

using Brareza.WebControls;
using Brareza;

namespace Brareza.WebControls
{
    #region Event arguments classes
    /// <summary>
    /// Custom event argument class that allow the developer to force the SimpleGrid to refresh.
    /// </summary>
    public class SimpleGridCallbackEventArgs
    {
        /// <summary>
        /// The internal constructor means only this assembly creates these arguments and hands them
        /// to the event handlers.
        /// </summary>
        internal SimpleGridCallbackEventArgs()
        {
        }

        /// <summary>
        /// ForceRefresh, this boolean is default set to false to ensure WYSIWIG via client scripting Callbacks.
        /// </summary>
        public bool ForceRefresh
        {
			get { return this._ForceRefresh; }
			set { _ForceRefresh = value; }
        }
        /// <summary>
        /// Defaults to false, so the grid refreshes after a callback only when a handler sets this
        /// to true.
        /// </summary>
        private bool _ForceRefresh;

		/// <summary>
		/// If the callback event handler needs to know what specific parameter was sent via
		/// the Callback AJAX mechanism to process the callback, use this property. Note that
		/// CallbackType = Server must be set, together with the handler of the Callback event 
		/// </summary>
		public string CallbackParameter
		{
			get { return _CallbackParameter; }
			set { _CallbackParameter = value; }
		}
		/// <summary>
		/// Starts empty instead of null, so handlers can compare or inspect it without a null check
		/// when no parameter was sent.
		/// </summary>
		private string _CallbackParameter = string.Empty;
    }
    #endregion
}
