using System;

using System.Reflection;


using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.Controls
{
	using Logging;

	/// <summary>
	/// UserControl for displaying the help information.
	/// </summary>
	public class NestedHelpControl : System.Web.UI.WebControls.CompositeControl
	{
        #region Variables
        private string _ProductID = null;
        private string _PageID = null;
        private string _Context = null;
		
		/// <summary>
		/// The data provider.
		/// </summary>
		public Brareza.WebControls.IHelpProvider DataProvider = null;
        #endregion

        #region Properties
        /// <summary>
        /// Get/set the _ProductID property.
        /// </summary>
        public string ProductID
        {
            get{ return _ProductID;}
            set{ _ProductID = value;}
        }

        /// <summary>
        /// Get/set the _PageID property.
        /// </summary>
        public string PageID
        {
            get{ return _PageID;}
            set{ _PageID = value;}
        }

        /// <summary>
        /// Get/set the _Context property.
        /// </summary>
        public string Context
        {
            get{ return _Context;}
            set{ _Context = value;}
        }

        /// <summary>
        /// Sets the data provider for the topics. Use this property to set a custom datasource.
        /// </summary>
        public string DataProviderType
        {
            set
            {
                // Dynamically get a reference to the help provider
                Type type = Type.GetType(value, true);
                ConstructorInfo constructor;
                try
                {
                    // GetConstructor returns null when there is no public parameterless
                    // constructor, and Invoke then fails with a NullReferenceException.
                    constructor = type.GetConstructor(new Type[0]);
                } 
                catch(Exception e)
                {
                    throw e;
                }
                // The cast throws when the type does not implement IHelpProvider.
                DataProvider = (Brareza.WebControls.IHelpProvider) constructor.Invoke(new object[0]);
            }
        }

        /// <summary>
        /// Client side redirect provider name.
        /// </summary>
        public string ClientRedirectHelpProvider
        {
            get
            {
                // ClientID is built into the function name so that several help controls on one
                // page each get a separate script function.
                return String.Format("RedirectHelpProvider_{0}", ClientID);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Method handles the Control.PreRender events.
        /// Makes sure a data provider is set and gets the help url from it.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Make sure we have a data provider
            if (DataProvider == null)
            {
                // Throw exception
                throw new Exception("HelpControl (" + this.ClientID + "): You must set a data provider.");
            }

            // Make sure they are not null
            ProductID = ProductID == null ? String.Empty : ProductID;
            // Providers always receive empty strings, never null.
            PageID = PageID == null ? String.Empty : PageID;
            Context = Context == null ? String.Empty : Context;

            using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "GetUrl"))
            {
                // The url is fetched here, and RenderBeginTag runs after prerender, so the script
                // sees this value.
                url = DataProvider.GetUrl(ProductID, PageID, Context);
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Method handles the Control.RenderBeginTag events.
        /// Writes the client script that sets the help url.
        /// </summary>
        /// <param name="writer">HtmlTextWriter</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            System.Text.StringBuilder javascript = new System.Text.StringBuilder("");

            javascript.Append(@"<script type=""text/javascript"" language=""javascript"">
<!-- //");
            // The url is escaped for a double-quoted script string, so a quote
            // or backslash in the url stays text. The doubled braces are literal braces in
            // the format string.
            javascript.AppendFormat(@"
function RedirectHelpProvider_{0}() {{
    //if (confirm(""debug RedirectHelpProvider_{0}()?"")) debugger;
    if (window.helpObject && window.helpObject.helpUrl) {{
        window.helpObject.helpUrl = ""{1}"";
    }}    
}}", ClientID, System.Web.HttpUtility.JavaScriptStringEncode(url));
            javascript.Append(@"
// --></script>");

            writer.Write(javascript.ToString());
            base.RenderBeginTag(writer);
        }
        #endregion

        #region Attributes
        private string url = string.Empty;
		#endregion
    }
}
