using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// Reads and writes values under HKEY_LOCAL_MACHINE.
	/// </summary>
	internal static class RegistryHelper
	{
		/// <summary>
		/// Returns defaultValue when the key or the value is missing.
		/// </summary>
		public static T ReadValue<T>(string keyName, string valueName, T defaultValue = default(T))
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
			{
				object value = key == null ? null : key.GetValue(valueName);
				return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
			}
		}

		public static T GetValue<T>(string keyName, string valueName, T defaultValue = default(T))
		{
			return ReadValue(keyName, valueName, defaultValue);
		}

		/// <summary>
		/// Opens the key for writing, creating it when missing, and hands it to change.
		/// </summary>
		public static void ChangeRegistry(string keyName, Action<RegistryKey> change)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
			{
				change(key);
			}
		}

		/// <summary>
		/// Every value under the key by name, or null when the key is missing. Values that do not convert
		/// to T are left out when skipInvalid is set.
		/// </summary>
		public static IDictionary<string, T> GetValues<T>(string keyName, bool ignoreCase, bool skipInvalid)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
			{
				if (key == null)
				{
					return null;
				}

				var values = new Dictionary<string, T>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
				foreach (string name in key.GetValueNames())
				{
					try
					{
						values[name] = (T)Convert.ChangeType(key.GetValue(name), typeof(T));
					}
					catch (Exception)
					{
						if (!skipInvalid)
						{
							throw;
						}
					}
				}
				return values;
			}
		}
	}
}
