using Microsoft.Win32;

namespace Brareza.LogViewer.Framework
{
	/// <summary>
	/// Provides strongly typed access to several application-specific 
	/// registry key values.
	/// </summary>
	public sealed class RegistrySettings
	{

		public const string RegistryPath = @"SOFTWARE\Brareza\LogViewer";
		public const string Wow64RegistryPath = @"SOFTWARE\Wow6432Node\Brareza\LogViewer";

		/// <summary>
		/// 0 means not checked yet, 1 means the Wow6432Node key exists, 2 means it does not or the
		/// check failed.
		/// </summary>
		static int hasWow64;

		RegistrySettings()
		{

		}

		/// <summary>
		/// Use <see cref="RegistrySettings.CheckForUpdates"/> to get or set
		/// whether LogViewer should automatically check for updates.
		/// </summary>
		public static bool CheckForUpdates
		{
			// A global setting, so it lives under LocalMachine.
			get { return GetBoolean( "CheckForUpdates", true, true ); }
			set { SetBoolean( "CheckForUpdates", value, true ); }
		}

		/// <summary>
		/// Gets or sets whether recent files should be monitored.
		/// </summary>
		public static bool MonitorRecentFiles
		{
			get { return GetBoolean( "MonitorRecentFiles", true, false ); }
			set { SetBoolean( "MonitorRecentFiles", value, false ); }
		}

		public static bool ZoomOut
		{
			get { return GetBoolean( "ZoomOut", true, false ); }
			set { SetBoolean( "ZoomOut", value, false ); }
		}

		/// <summary>
		/// Stored per user, with a default of 200000.
		/// </summary>
		public static int AutoClear
		{
			get { return GetInt32( "AutoClear", 200000, false ); }
			set { SetInt32( "AutoClear", value, false ); }
		}

		public static int AutoClearSize
		{
			get { return GetInt32( "AutoClearSize", 50000, false ); }
			set { SetInt32( "AutoClearSize", value, false ); }
		}

		/// <summary>
		/// Indicates whether current system supports wow64.
		/// </summary>
		public static bool HasWow6432Node
		{
			get
			{
				// Probed only once; the result is cached for the life of the process.
				if ( hasWow64 == 0 )
				{
					try
					{
						using ( RegistryKey key = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Wow6432Node", false ) )
						{
							if ( key != null )
							{
								hasWow64 = 1;
							}
							else
							{
								hasWow64 = 2;
							}
						}
					}
					catch
					{
						// A failed probe is treated as having no Wow64 node, so the mirrored path
						// is skipped.
						hasWow64 = 2;
					}
				}

				return hasWow64 == 1;
			}
		}

		/// <summary>
		/// Returns object stored in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="defaultValue">The value to return if registry path or the value itself doesn't exist.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static object GetValue( string path, object defaultValue, bool global )
		{
			try
			{
				RegistryKey root = global ? Registry.LocalMachine : Registry.CurrentUser;

				// A missing key under the chosen root falls back to the Wow6432Node path, but only
				// when reading global settings.
				using ( RegistryKey registry = root.OpenSubKey( RegistryPath ) )
				{
					if ( registry != null )
					{
						// When the key exists but the value does not, registry GetValue returns
						// defaultValue.
						return registry.GetValue( path, defaultValue );
					}

					if ( global && HasWow6432Node )
					{
						using ( RegistryKey registry2 = Registry.LocalMachine.OpenSubKey( Wow64RegistryPath ) )
						{
							if ( registry2 != null )
							{
								return registry2.GetValue( path, defaultValue );
							}
						}
					}

					return defaultValue;
				}
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Set <c>value</c> in the current user or local machine registry at <c>key path</c>.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="value">The value to store with the specified registry key.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static void SetValue( string path, object value, bool global )
		{
			try
			{
				RegistryKey root = global ? Registry.LocalMachine : Registry.CurrentUser;

				// CreateSubKey creates the path when it is missing; writing to LocalMachine
				// usually needs elevation, and any failure is ignored.
				using ( RegistryKey registry = root.CreateSubKey( RegistryPath ) )
				{
					registry.SetValue( path, value );
				}

				// Global values are mirrored into the Wow6432Node path so that readers from either
				// view find them.
				if ( global && HasWow6432Node )
				{
					using ( RegistryKey registry = Registry.LocalMachine.CreateSubKey( Wow64RegistryPath ) )
					{
						registry.SetValue( path, value );
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns string stored in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="defaultValue">The value to return if registry path or the value itself doesn't exist.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static string GetString( string path, string defaultValue, bool global )
		{
			try
			{
				// A stored value of another registry type makes the cast throw, and the default is
				// returned.
				return (string) GetValue( path, defaultValue, global );
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Stores string value in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="value">The value to store with the specified registry key.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static void SetString( string path, string value, bool global )
		{
			try
			{
				SetValue( path, value, global );
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns boolean stored in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="defaultValue">The value to return if registry path or the value itself doesn't exist.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static bool GetBoolean( string path, bool defaultValue, bool global )
		{
			try
			{
				// Booleans are stored as 1 or 0 integers; any nonzero value reads as true, and a
				// value that is not an int gives the default.
				return (int) GetValue( path, defaultValue ? 1 : 0, global ) != 0;
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Stores boolean value in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="value">The value to store with the specified registry key.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static void SetBoolean( string path, bool value, bool global )
		{
			try
			{
				// Stored as an int so that it reads back through GetBoolean.
				SetValue( path, value ? 1 : 0, global );
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns int stored in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="defaultValue">The value to return if registry path or the value itself doesn't exist.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static int GetInt32( string path, int defaultValue, bool global )
		{
			try
			{
				return (int) GetValue( path, (int) defaultValue, global );
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Stores int value in the registry for specified key and path.
		/// </summary>
		/// <param name="path">Path to the registry value, relative to software/brareza/logviewer.</param>
		/// <param name="value">The value to store with the specified registry key.</param>
		/// <param name="global">Whether to use global, i.e. LocalMachine, or current user registry.</param>
		public static void SetInt32( string path, int value, bool global )
		{
			try
			{
				SetValue( path, (int) value, global );
			}
			catch
			{
			}
		}
	}
}
