/*
 * Wraps the ResourceTargeBuilder control as a selector; its one override supplies the path of the
 * page that shows the control on its own.
 */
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
using Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls;

namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	[ToolboxData("<{0}:ResourceTargetBuilderWrapper runat=\"server\"></{0}:ResourceTargetBuilderWrapper>")]
	public class ResourceTargetBuilderWrapper : SelectorWrapperBase
	{
		protected override string StandAloneControlPageAbsolutePath
		{
			get
			{
				// Built from the current page and the GUID of the ResourceTargeBuilder type; the
				// null and false arguments match those used by ResourceTargetSelectorWrapper.
				return VirtualControlHandler.GetVirtualWindowPath(this.Page, typeof(ResourceTargeBuilder).GUID, null, false);
			}
		}
	}
}
