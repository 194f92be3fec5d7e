/*
 * Base web control for cleanup task editors, holding a helper that picks a drop-down entry for a
 * numeric value.
 */
using System;
using System.Resources;
using System.Web.UI.WebControls;

using ComponentArt.Web.UI;

using Brareza.Common;
using Brareza.DotNetLib.Security;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.UI;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.WebControls;

namespace Brareza.TaskManagement.Maintenance
{
    [System.Runtime.InteropServices.Guid("E95EF549-21AD-4D61-9C0A-587ACF0A92D7")]
    public class CleanupTaskEditControlBase : WebControl
    {
        /// <summary>
        /// Scans from the last item down and returns the index of the first one whose numeric Value
        /// is at or below value, or 0 if none is. Example: for ascending values 10, 100 and 1000,
        /// 500 selects index 1 and 5 selects 0. Each Value must parse as an int, or int.Parse
        /// throws.
        /// </summary>
        internal static int FindSelectedValue(ListItemCollection list, int value)
        {
            int result = 0;
            for (int num = list.Count - 1; num >= 0; num--)
            {
                if (value >= int.Parse(list[num].Value))
                {
                    result = num;
                    break;
                }
            }
            return result;
        }
    }
}
