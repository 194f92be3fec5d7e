/*
 * Bit flags for a client task server's base status; values combine with OR, and Zero means no flag
 * is set.
 */
using System;

namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
    [Flags]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    public enum ClientTaskServerBaseStatus
    {
        Zero = 0x00,
        Installed = 0x01,
        Registered = 0x02,
        Active = 0x04,
        InstallationPending = 0x08
    }
}
