using System;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Targeting
{
    /// <summary>
    /// Represents an open or save file dialog that is specifically designated for use with fieldtargeting.
    /// </summary>
    [Serializable]
    [Guid("3050995d-790a-41bf-998d-3b05bacf63e6")]
    public class ResourceTargetOpenSaveItem : BaseOpenSaveItem
    {
    }
}
