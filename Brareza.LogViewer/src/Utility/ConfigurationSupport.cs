/*
 * Supplies log folder paths: one under the temp folder, one under the system directory, and a
 * folder path read from or written to the registry.
 */
using System;
using System.IO;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.UI.Forms;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Utility
{
	public static class ConfigurationSupport
	{
		public static string SimLogDirectory
		{
			get
			{
				return Path.Combine( Path.GetTempPath(), "SIM Logs" );
			}
		}

		public static string WindowsLogDirectory
		{
			get { return Path.Combine( Environment.SystemDirectory, "Brareza Logs" ); }
		}

		/// <summary>
		/// Tries the registry value, then its Wow6432Node copy when that node exists, then a folder
		/// under common application data, each only if the folder exists. Last it falls back to the
		/// system-directory path without checking that it exists. Null comes back only after an
		/// error has been shown.
		/// </summary>
		public static string NSLogDirectory
		{
			get
			{
				try
				{
					string fpath =
						StringOps.ToString( RegistryOps.GetValue( @"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\FilePath",
							null, RegistryFlags.Optional ) );
					if ( !string.IsNullOrEmpty( fpath ) && Directory.Exists( fpath ) )
						return fpath;
					if ( RegistrySettings.HasWow6432Node )
					{
						fpath = StringOps.ToString( RegistryOps.GetValue( @"SOFTWARE\Wow6432Node\Brareza\eXpress\Event Logging\LogFile\FilePath", null, RegistryFlags.Optional ) );
						if ( !string.IsNullOrEmpty( fpath ) && Directory.Exists( fpath ) )
							return fpath;
					}
					fpath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), @"Alvovio\SMP\Logs" );
					if ( Directory.Exists( fpath ) )
						return fpath;
					return Path.Combine( Environment.SystemDirectory, "Brareza Logs" );
				}
				catch ( Exception exc )
				{
					DialogBase.ShowExternal( exc );
				}
				return null;
			}
			// Writes both registry locations when the Wow6432Node exists, so either lookup in the
			// getter finds the new path.
			set
			{
				try
				{
					RegistryOps.SetValue( @"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\FilePath", value, RegistryFlags.Optional );
					if ( RegistrySettings.HasWow6432Node )
						RegistryOps.SetValue( @"SOFTWARE\Wow6432Node\Brareza\eXpress\Event Logging\LogFile\FilePath", value, RegistryFlags.Optional );
				}
				catch ( Exception exc )
				{
					DialogBase.ShowExternal( exc );
				}
			}
		}
	}
}
