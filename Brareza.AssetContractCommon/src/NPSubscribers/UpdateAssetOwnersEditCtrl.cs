using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.StandardItems.Policies;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.Security;
using Brareza.Common;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.NS.ResourceManagement;

namespace Brareza.AssetContractCommon.NPSubscribers
{
	/// <summary>
	/// Summary description for UpdateAssetOwnersEditCtrl.
	/// This control is basically a modified version of UpdateCMDBMachineEditCtrl introduced in
	/// enterprise inventory solution. At the moment there is no use for this control but it is kept
	/// for future.
	/// </summary>
    [Guid("6CE58122-B782-4B9F-A3ED-1225DDE7B2CF")]
    public class UpdateAssetOwnersEditCtrl : System.Web.UI.Control, IPolicyActionUIControl
	{
	    /// <summary>
	    /// Holds no configuration: the getter always returns an empty string and the setter
	    /// discards the value, only building child controls.
	    /// </summary>
	    public string ConfigurationXml
	    {
	        get
	        {
	            EnsureChildControls();

	            return "";
	        }

	        set
	        {
	            EnsureChildControls();
	        }
	    }
	}
}
