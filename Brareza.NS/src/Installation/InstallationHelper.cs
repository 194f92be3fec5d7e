using System;
using System.IO;
using Microsoft.Win32;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Where the server is installed: the InstallDir value under the server's registry key, else the folder this code runs from.
	/// </summary>
	public static class InstallationHelper
	{
		/// <summary>
		/// The server's install folder (…\Notification Server).
		/// </summary>
		public static string InstallPath
		{
			get
			{
				string path = Registry.GetValue(DbConfiguration.RegistryKey, "InstallDir", null) as string;
				return string.IsNullOrEmpty(path) ? AppDomain.CurrentDomain.BaseDirectory : path;
			}
		}

		/// <summary>
		/// The folder all products are installed under: the parent of the server's folder.
		/// </summary>
		public static string RootInstallPath
		{
			get
			{
				DirectoryInfo parent = Directory.GetParent(InstallPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
				return parent == null ? InstallPath : parent.FullName;
			}
		}

		/// <summary>
		/// The server's configuration folder.
		/// </summary>
		public static string ConfigPath
		{
			get { return Path.Combine(InstallPath, "Config"); }
		}
	}
}
