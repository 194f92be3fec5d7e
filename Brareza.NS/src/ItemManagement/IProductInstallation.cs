/*
 * A product item that installs and uninstalls itself and its default configuration, reporting
 * whether it is the primary installation, its directory and the Guids of products it requires.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
    [Guid("649F3614-3875-4361-B668-0F47AEECAE50")]
    public interface IProductInstallation : IItem
    {
        void InstallProduct();

        void UninstallProduct();

        void InstallDefaultProductConfiguration();

        void UninstallDefaultProductConfiguration();

        bool PrimaryInstallation { get; }

        string InstallationDirectory { get; }

        GuidCollection RequiredProductInstallationGuids { get; }
    }
}
