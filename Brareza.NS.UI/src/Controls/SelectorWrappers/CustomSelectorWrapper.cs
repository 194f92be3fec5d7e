/*
 * Configures a custom selector control shown in its own window. It keeps three settings as strings
 * in the base class's extended-argument store: a plugin type, a plugin state string and a
 * cache-clearing flag. Each property reads that store again on every access. The
 * post-instantiation script therefore carries whatever was assigned before it is generated,
 * copying each set value onto the client-side object through _setExtendedArg. The window path
 * comes from the GUID of the CustomSelector container type, and no data provider is required.
 */
namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	using System.Web.UI;
	using System.Text;
    using System.Security.Cryptography;
	using System.Web.UI.WebControls;
    using System;
	using System.Resources;

    using Brareza.Common;
    using Brareza.NS.Exceptions;
    using Brareza.NS.Logging;
    using Brareza.NS.UI.Controls.SelectorWrappers;



    /// <summary>
    /// Wraps the CustomSelector control and abstracts some of the application constants
    /// per application version.
    /// </summary>
    [ToolboxData("<{0}:CustomSelectorWrapper runat=\"server\"></{0}:CustomSelectorWrapper>")]
    public class CustomSelectorWrapper : SelectorWrapperBase
    {
        /// <summary>
        /// Keys into ExtendedArgs; the same strings are sent to the client as argument names, so
        /// both sides must agree on them.
        /// </summary>
        private string pluginType_Key = "PluginType";
        private string pluginStateString_Key = "PluginStateString";
        private string clearDataCacheOnLoad_Key = "ClearDataCacheOnLoad";

        #region BEGIN:  Public Properties

        public Type PluginType
        {
            get
            {
                string typeString = GetExtendedArgValue(pluginType_Key);

                if (typeString == null)
                {
                    return null;
                }

                // Passing true makes an unresolvable assembly-qualified name throw rather than
                // return null.
                return Type.GetType(typeString, true);
            }
            set
            {
                // Expects a non-null type. The interface is looked up by its simple name, and a
                // type lacking it only logs a warning: its name is still stored.
                if (value.GetInterface("ICustomSelectorPluginControl") == null)
                {
                    EventLog.ReportWarning(string.Format("The CustomSelectorWrapper was assigned a plugin of type {0}. This type does not implement {1} so no event handler will fire when the add button is clicked.", value.FullName, typeof(ICustomSelectorPluginControl).FullName));
                }
                
                ExtendedArgs[pluginType_Key] = value.AssemblyQualifiedName;
            }
        }

        public string PluginStateString
        {
            get { return GetExtendedArgValue(pluginStateString_Key); }
            set { ExtendedArgs[pluginStateString_Key] = value; }
        }

        public bool ClearDataCacheOnLoad
        {
            get
            {
                string val = GetExtendedArgValue(clearDataCacheOnLoad_Key);
                if (val == null)
                {
                    return false;
                }
                // bool.Parse accepts the "True"/"False" text the setter writes, ignoring case; any
                // other stored text throws FormatException.
                return bool.Parse(val);
            }
            set { ExtendedArgs[clearDataCacheOnLoad_Key] = value.ToString(); }
        }

        #endregion END:  Public Properties

        #region BEGIN:  Protected Properties

        protected override string StandAloneControlPageAbsolutePath
        {
            get
            {
                return VirtualControlHandler.GetVirtualWindowPath(this.Page, typeof(ContainerControls.CustomSelector).GUID, null, false);
            }
        }

        public override string DataProviderAssemblyName
        {
            get
            {
                return null;
            }
        }

        internal override bool RequiresDataProviderType
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns a script element, even when no setting is present. Each set value adds a
        /// statement that runs only if a global named after ClientID exists and is non-null.
        /// </summary>
        public override string ClientSidePostInstantiationScript
        {
            get
            {
                StringBuilder b = new StringBuilder();

                b.Append(
@"
<script language=""javascript"" type=""text/javascript"">
<!-- CustomSelectorWrapper post-instantation -->"
                );

                if (PluginType != null)
                {
                    // Key and value are escaped for JavaScript because both land inside
                    // double-quoted string literals.
                    b.Append(string.Format(
@"
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}._setExtendedArg(""{1}"", ""{2}"");
",
                        this.ClientID,
                        Escaping.Escape(pluginType_Key, EscapeFor.JavaScript),
                        Escaping.Escape(PluginType.AssemblyQualifiedName, EscapeFor.JavaScript)
                    ));
                }

                if (PluginStateString != null)
                {
                    b.Append(string.Format(
@"
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}._setExtendedArg(""{1}"", ""{2}"");
",
                        this.ClientID,
                        Escaping.Escape(pluginStateString_Key, EscapeFor.JavaScript),
                        Escaping.Escape(PluginStateString, EscapeFor.JavaScript)
                    ));
                }

                // Only a true flag is written, as the text "True"; false produces no statement at
                // all.
                if (ClearDataCacheOnLoad)
                {
                    b.Append(string.Format(
@"
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}._setExtendedArg(""{1}"", ""{2}"");
",
                        this.ClientID,
                        Escaping.Escape(clearDataCacheOnLoad_Key, EscapeFor.JavaScript),
                        Escaping.Escape(ClearDataCacheOnLoad.ToString(), EscapeFor.JavaScript)
                    ));
                }

                b.Append(
@"
<!-- End CustomSelectorWrapper post-instantation -->
</script>
"
                );

                return b.ToString();
            }
        }

        #endregion
    }
}
