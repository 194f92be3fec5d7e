using System;
using Microsoft.Win32;

namespace Brareza.Common
{
	/// <summary>
	/// What Windows Installer recorded of an installed product (its uninstall entry): where it is installed and its version.
	/// </summary>
	public static class MsiHelper
	{
		private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

		/// <summary>
		/// The product's install directory; null when the product is not installed.
		/// </summary>
		public static string GetProductInstallationDirectory(Guid productCode)
		{
			return GetValue(productCode, "InstallLocation") as string;
		}

		/// <summary>
		/// The installed product's version; null when the product is not installed.
		/// </summary>
		public static Version GetProductVersion(Guid productCode)
		{
			Version version;
			return Version.TryParse(GetValue(productCode, "DisplayVersion") as string, out version) ? version : null;
		}

		private static object GetValue(Guid productCode, string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + productCode.ToString("B").ToUpperInvariant()))
				return key == null ? null : key.GetValue(name);
		}
	}
}
