/*
 * Manages virtual windows for a page. At render time it writes the scripts and styles of the
 * virtual window, help and messaging controls. It then pushes its settings to its client object
 * through the script manager: the window limit, localized strings from this class's resources, and
 * the title and title icon. The three settings live in plain private fields, so a value is sent
 * only if it is set in the same request before RenderBeginTag runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Resources;
using System.Reflection;

/*! \addtogroup VirtualWindowControl
 *  \{
 */

namespace Brareza.WebControls
{
    [System.Runtime.InteropServices.Guid("17932e9b-dda2-40fd-a0ee-0b155f8f5a80")]
    [RenderCssAndJSFiles(false, true)]
    [Designer(typeof(VirtualWindowManagerControlDesigner)), ToolboxBitmap(typeof(VirtualWindowManagerControl), "VirtualWindowManagerControl.VirtualWindowManagerControl.bmp")]
    public class VirtualWindowManagerControl : BrarezaCompositeControl
    {

        /// <summary>
        /// The value -1 means no limit. It is sent unquoted through ToString, so 5 reaches the
        /// client as the number 5.
        /// </summary>
        private int _MaxNumberOfWindows = -1;
        private string _Title = string.Empty;
        private string _TitleIconUrl = string.Empty;

        /// <summary>
        /// Reads from the resource set named after this class's type; the keys used in
        /// RenderBeginTag are noOnHelp, okToClose1 to okToClose3 and Loading.
        /// </summary>
        ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);



        /// <summary>
        /// The constructor
        /// </summary>
        public VirtualWindowManagerControl()
        {
            // RenderBeginTag depends on ScriptManager.ClientObjects, so script management is
            // switched on from construction.
            EnableScriptManager = true;
        }



        /// <summary>
        /// Get or set the maximum number of virtual windows allowed to be open at one time. The
        /// user will be prompted not to open any more windows if they exceed this value. 
        /// A value of -1 indicates no maximum.
        /// </summary>
        public int MaxNumberOfWindows
        {
            get
            {
                return _MaxNumberOfWindows;
            }

            set
            {
                _MaxNumberOfWindows = value;
            }
        }


        /// <summary>
        /// Set the title of the window
        /// </summary>
        [Category("Brareza"),
         DefaultValue(""),
         Localizable(false),
         Bindable(true),
         Description("Gets/sets the title for the virtual windows")]
        public string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                _Title = value;
            }
        }

        /// <summary>
        /// Set the icon url of the window
        /// </summary>
        [
            Category("Brareza"),
            DefaultValue(""),
            Localizable(false),
            Bindable(true),
            Description("Gets/sets the icon for the virtual windows")
        ]
        public string TitleIconUrl
        {
            get
            {
                return _TitleIconUrl;
            }

            set
            {
                _TitleIconUrl = value;
            }
        }

        /// <summary>
        /// At render begin, write out all of the JS and CSS needed for virtual window controls
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            ScriptWriter.WriteJSAndCSS(typeof(VirtualWindowControl), writer, Page);
            ScriptWriter.WriteJS(typeof(HelpControl), writer, Page);
            ScriptWriter.WriteJS(typeof(MessagingControl), writer, Page);

            ScriptManager.ClientObjects.ModifyClientObject("maxWindows", MaxNumberOfWindows.ToString());
            // Each value is passed as JavaScript source text, so strings are wrapped in double
            // quotes; a missing resource key returns null and becomes the empty literal "".
            ScriptManager.ClientObjects.ModifyClientObject("noHelpFunction", "\"" + rm.GetString("noOnHelp") + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString1", "\"" + rm.GetString("okToClose1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString2", "\"" + rm.GetString("okToClose2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString3", "\"" + rm.GetString("okToClose3") + "\"");

            if (string.IsNullOrEmpty(Title) == false)
            {
                // The title is JavaScript-encoded before quoting, so a double quote inside it is
                // escaped and stays within the literal; an empty title still sends "" rather than
                // leaving titleString unset.
                ScriptManager.ClientObjects.ModifyClientObject("titleString", "\"" + System.Web.HttpUtility.JavaScriptStringEncode(Title) + "\"");
            }
            else
            {
                ScriptManager.ClientObjects.ModifyClientObject("titleString", "\"\"");
            }

            if (string.IsNullOrEmpty(TitleIconUrl) == false)
            {
                ScriptManager.ClientObjects.ModifyClientObject("titleIconString", "\"" + System.Web.HttpUtility.JavaScriptStringEncode(TitleIconUrl) + "\"");
            }
            else
            {
                // Without an icon URL the client gets the embedded empty icon's resource link, so
                // titleIconString is set in both branches.
                ScriptManager.ClientObjects.ModifyClientObject("titleIconString", "\"" + ResourceDealer.GetResourceLink("emptyIcon.gif", "VirtualWindowControl") + "\"");
            }
            ScriptManager.ClientObjects.ModifyClientObject("loadingText", "\"" + rm.GetString("Loading") + "\"");

            // The base tag is written only after every client object value has been registered.
            base.RenderBeginTag(writer);
        }
    }
}

/*! \} */
