/*
 * Declares an empty subclass of MultiRowDataClassControl that adds no members, so it behaves just
 * as its base. It is marked obsolete in favor of that base class.
 */
using System;
using System.Reflection;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.Controls.EditControls;
using System.Runtime.InteropServices;
[assembly: AssemblyVersion("7.1.1007.0")]
namespace Brareza.AssetContractCommon.Controls
{	
    [Guid("5C400CA2-519A-4405-B50D-713305484D38")]
    [Obsolete("Use the base MultiRowDataClassControl instead.")]
    public class MultiRowDataClassExt : MultiRowDataClassControl
    {
    }
}
