/*
 * Help provider that builds no real URLs: the three-part GetUrl joins its arguments with spaces,
 * and the script it emits shows the given url in an alert.
 */
namespace Brareza.WebControls.DataProviders {
    public class SimpleHelpProvider : IHelpProvider {

        #region IHelpProvider Members

        public string GetUrl(string productId, string pageId, string context) {
            // For example, ("p", "q", "c") gives "p q c".
            return productId + " " + pageId + " " + context;
        }

        public string GetUrl(string metaTagContentAttribute) {
            return metaTagContentAttribute;
        }

        #endregion

        #region IScriptProvider Members

        /// <summary>
        /// Must match the function name defined in Script, which is onHelp.
        /// </summary>
        public string HelpFunctionName {
            get { return "onHelp"; }
        }

        public string Script {
            get {
                return "<script type=\"text/javascript\">function onHelp(url){alert(url);}</script>";
            }
        }

        #endregion
    }
}
