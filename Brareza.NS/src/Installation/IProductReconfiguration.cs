using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Installation
{
    /// <summary>
    /// Core installation controller at service side will recognize this flag
    /// indicating that product is reconfigurable and will trigger postionned scripts
    /// should database fail being configured.
    /// </summary>
    [Guid("60da15e1-00e8-4b5e-9e37-1c3326bf91ac")]
    public interface IProductReconfiguration
    {
        /// <summary>
        /// Called once the database has been configured again, so the product can rerun its
        /// dependent setup.
        /// </summary>
        void DatabaseReconfigured();
    }
}
