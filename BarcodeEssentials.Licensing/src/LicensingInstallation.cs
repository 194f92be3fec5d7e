/*
 * Product-installation item that exposes the install directory, asked of MSI by the fixed product
 * code on first read and cached in a static field afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using BarcodeEssentials.Licensing.Constants;

namespace BarcodeEssentials.Licensing
{
    [Guid("71fb7bf3-3d45-4787-b2f7-5a1ac699c2e4")]
    public class LicensingInstallation : ProductInstallation
	{
        private static string _installPath = null;
        public static string InstallationPath
        {
            get
            {
                // Null means not yet looked up, so a null lookup result is retried on the next
                // read.
                if (_installPath == null)
                {
                    _installPath = MsiHelper.GetProductInstallationDirectory(Guids.MsiProductCode);
                }

                return _installPath;
            }
        }
	}
}
