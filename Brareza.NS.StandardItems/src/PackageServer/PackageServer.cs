/*
 * Declares an internal class with no members, tagged with a fixed Guid attribute that gives the
 * type a stable identifier.
 */
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.PackageServer
{
    using System;
    using Brareza.Common;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.StandardItems.SiteServer;
    using Brareza.NS.StandardItems.SiteServer.Resources;

    [Guid("83f14980-49b3-4a04-a1f6-b21bffc2bb55")]
    internal class PackageServer
    {
    }
}
