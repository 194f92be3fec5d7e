/*
 * Wraps the ResourceTargetSelector control and lets a page attach a client-side handler for its
 * target-builder button. The handler is kept in ExtendedArgs and, once set, is written into the
 * script that runs after the client object is created.
 */
using Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls;
using Brareza.NS.Logging;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Xml.Serialization;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	[ToolboxData("<{0}:ResourceTargetSelectorWrapper runat=\"server\"></{0}:ResourceTargetSelectorWrapper>")]
	public class ResourceTargetSelectorWrapper : SelectorWrapperBase
	{
		/// <summary>
		/// One string serves both as the ExtendedArgs key and as the property name set on the
		/// client object, so the two stay equal.
		/// </summary>
		private readonly string clientSideOnTargetBuilderButtonClick_Key = "clientSideOnTargetBuilderButtonClick";

		protected override string StandAloneControlPageAbsolutePath
		{
			get
			{
				return	VirtualControlHandler.GetVirtualWindowPath(this.Page, typeof(ResourceTargetSelector).GUID, null, false);
			}
		}

		public override string ClientSidePostInstantiationScript
		{
			get
			{
				if(this.ClientSideOnTargetBuilderButtonClick == null)
					return base.ClientSidePostInstantiationScript;

				// Example: ClientID "sel1" and handler "onBuild" yield
				// sel1.clientSideOnTargetBuilderButtonClick = onBuild, skipped when sel1 is
				// undefined or null; this script replaces the base script rather than adding to
				// it.
				return string.Format(@"
<script language=""javascript"" type=""text/javascript"">
<!-- ResourceTargetSelectorWrapper post-instantation -->
if (!(typeof({0}) == ""undefined"" || {0} == null))
  {0}.{1} = {2};
<!-- End ResourceTargetSelectorWrapper post-instantation -->
</script>
",
													this.ClientID, clientSideOnTargetBuilderButtonClick_Key, this.ClientSideOnTargetBuilderButtonClick);
			}
		}

		public string ClientSideOnTargetBuilderButtonClick
		{
			get{return GetExtendedArgValue(clientSideOnTargetBuilderButtonClick_Key);}
			set{ExtendedArgs[clientSideOnTargetBuilderButtonClick_Key] = value;}
		}
	}
}
