using System.Runtime.InteropServices;

using System.Collections.Generic;
using Brareza.NS.ResourceManagement.DelayLoad;

namespace Brareza.NS.Targeting
{
    /// <summary>
    /// Summary description for IResourceTarget2.
    /// </summary>
    [Guid("1DE9DF5D-F45B-4864-803C-BF61723F9D54")]
    public interface IResourceTarget2 : IResourceTarget
    {
        /// <summary>
        /// Calculate the resources, members of this collection.
        /// </summary>
        /// <returns>CmResourceTargetList</returns>
        /// <permission>Allowed for all to call.</permission>
        ICollection<DelayLoadResource> Evaluate2();
    }
}
