// Stand-in for Microsoft.Deployment.WindowsInstaller.ProductInstallation: a product installed by Windows Installer; reading one needs msi.dll.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class ProductInstallation
	{
		public ProductInstallation(string productCode)
		{
			throw InstallerException.NoMsi(productCode);
		}

		public Version ProductVersion
		{
			get { throw InstallerException.NoMsi("ProductVersion"); }
		}
	}
}
