using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// A message filter to filter for ResourceAddedMessage type messages.
    /// </summary>
    [Guid("6DA8A87C-BDC0-472A-9B50-D0200477770A")]
    public class ResourceAddedFilter : ResourceManagementMessageFilter
    {
        /// <summary>
        /// Get the guid for resource added messages
        /// </summary>
        public override Guid NSMessageTypeGuid
        {
            // The filter matches on the GUID attribute declared on ResourceAddedMessage.
            get { return typeof( ResourceAddedMessage ).GUID; }
        }
    }
}
