/*
 * Configures a data selector shown in its own window. It keeps two optional settings as strings in
 * the base class's extended-argument store: a select caption and a flag that disables the
 * background. The post-instantiation script assigns each set value directly as a property on the
 * client-side object named after ClientID. When neither is set, it returns the base class's script
 * instead.
 */
namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    using System.Web.UI;
    using System.Text;
    using System.Web.UI.WebControls;

    using Brareza.Common;
    using Brareza.NS.Exceptions;
    using Brareza.NS.Logging;
    using Brareza.NS.UI.Controls.SelectorWrappers;



    /// <summary>
    /// Wraps the DataSelector control and abstracts some of the application constants
    /// per application version.
    /// </summary>
    [ToolboxData("<{0}:DataSelectorWrapper runat=\"server\"></{0}:DataSelectorWrapper>")]
    public class DataSelectorWrapper : SelectorWrapperBase
    {
        /// <summary>
        /// Used both as ExtendedArgs keys and, unescaped, as client-side property names, so they
        /// must remain valid JavaScript identifiers.
        /// </summary>
        private string selectText_Key = "selectText";
        private string disableBackground_Key = "disableBackground";

        protected override string StandAloneControlPageAbsolutePath
        {
            get
            {
                // The window path is keyed by the GUID of the DataSelector container type.
                return VirtualControlHandler.GetVirtualWindowPath(this.Page, typeof(ContainerControls.DataSelector).GUID, null, false);
            }
        }

        public override string ClientSidePostInstantiationScript
        {
            get
            {
                // Reading DisableBackground here means an invalid stored value throws while the
                // script is being built.
                if (SelectText == null && DisableBackground == null)
                {
                    return base.ClientSidePostInstantiationScript;
                }

                StringBuilder b = new StringBuilder();

                b.Append(
@"
<script language=""javascript"" type=""text/javascript"">
<!-- DataSelectorWrapper post-instantation -->"
                );

                if (SelectText != null)
                {
                    // The caption is escaped and placed in quotes, so it arrives on the client as
                    // a JavaScript string.
                    b.Append(string.Format(
@"
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}.{1} = ""{2}"";
",
                        this.ClientID,
                        selectText_Key,
                        Escaping.Escape(SelectText, EscapeFor.JavaScript)
                    ));
                }
                
                if (DisableBackground != null)
                {
                    // The flag is emitted as a bare true/false literal, not as a string.
                    b.Append(string.Format(
@"
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}.{1} = {2};
",
                        this.ClientID,
                        disableBackground_Key,
                        this.DisableBackground.Value ? "true" : "false"
                    ));
                }

                b.Append(
@"
<!-- End DataSelectorWrapper post-instantation -->
</script>
"
                );

                return b.ToString();
            }
        }

        #region BEGIN:  Custom-Arg Properties

        public string SelectText
        {
            get { return GetExtendedArgValue(selectText_Key); }
            set { ExtendedArgs[selectText_Key] = value; }
        }
        
        /// <summary>
        /// Three states: null when unset, otherwise the exact lowercase text "true" or "false". Any
        /// other text, such as "True", throws BrireRenException.
        /// </summary>
        public bool? DisableBackground
        {
            get
            {
                string val = GetExtendedArgValue(disableBackground_Key);

                if (val == null)
                {
                    return null;
                }
                
                if (val == "true")
                {
                    return true;
                }

                if (val == "false")
                {
                    return false;
                }

                throw new BrireRenException(string.Format("Invalid value: {0}.", val));
            }
            set
            {
                if (value == null)
                {
                    // Null is stored rather than the entry being removed, and the getter treats
                    // that null as unset.
                    ExtendedArgs[disableBackground_Key] = null;
                    return;
                }

                ExtendedArgs[disableBackground_Key] = value.Value ? "true" : "false";
            }
        }

        #endregion END:  Custom-Arg Properties
    }
}
