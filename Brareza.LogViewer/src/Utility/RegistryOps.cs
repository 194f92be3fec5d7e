using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Utility
{
	/// <summary>
	/// Registry values addressed by one path, "KEY\...\ValueName", under HKEY_LOCAL_MACHINE unless
	/// the path starts with HKEY_CURRENT_USER\ or HKCU\. An int argument is a retry count.
	/// </summary>
	public static class RegistryOps
	{
		private static RegistryKey Split(string path, out string key, out string name)
		{
			RegistryKey root = Registry.LocalMachine;
			foreach (var prefix in new[] { "HKEY_CURRENT_USER\\", "HKCU\\" })
				if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					root = Registry.CurrentUser;
					path = path.Substring(prefix.Length);
				}
			foreach (var prefix in new[] { "HKEY_LOCAL_MACHINE\\", "HKLM\\" })
				if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					path = path.Substring(prefix.Length);
			int i = path.LastIndexOf('\\');
			key = i >= 0 ? path.Substring(0, i) : string.Empty;
			name = i >= 0 ? path.Substring(i + 1) : path;
			return root;
		}

		public static object GetValue(string path)
		{
			return GetValue(path, null, RegistryFlags.Optional);
		}

		public static object GetValue(string path, object def)
		{
			return GetValue(path, def, RegistryFlags.Optional);
		}

		public static object GetValue(string path, object def, RegistryFlags flags)
		{
			try
			{
				string key, name;
				using (RegistryKey k = Split(path, out key, out name).OpenSubKey(key, false))
					return k == null ? def : k.GetValue(name, def);
			}
			catch (Exception)
			{
				if ((flags & RegistryFlags.Optional) == 0)
					throw;
				return def;
			}
		}

		public static object GetValue(string path, object def, int retries)
		{
			for (int i = 1; ; i++)
			{
				try
				{
					return GetValue(path, def, RegistryFlags.None);
				}
				catch (Exception)
				{
					if (i >= retries)
						return def;
					Thread.Sleep(10);
				}
			}
		}

		public static T Get<T>(string path, T def)
		{
			object v = GetValue(path, null);
			if (v is T)
				return (T) v;
			try
			{
				return v == null ? def : (T) Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return def;
			}
		}

		public static string GetString(string path, string def)
		{
			object v = GetValue(path, null);
			return v == null ? def : StringOps.ToString(v);
		}

		public static int GetInt(string path)
		{
			return GetInt(path, 0);
		}

		/// <summary>Reads DWORD, string or (4-byte) binary values.</summary>
		public static int GetInt(string path, int def)
		{
			object v = GetValue(path, null);
			var bytes = v as byte[];
			if (bytes != null)
				return bytes.Length >= 4 ? BitConverter.ToInt32(bytes, 0) : def;
			if (v is int)
				return (int) v;
			return v == null ? def : IntOps.Str2Int(v.ToString(), def);
		}

		public static bool GetBool(string path, bool def)
		{
			object v = GetValue(path, null);
			if (v is int)
				return (int) v != 0;
			return v == null ? def : BoolOps.Str2Bool(v.ToString(), def);
		}

		public static void SetValue(string path, object value)
		{
			SetValue(path, value, RegistryFlags.None);
		}

		public static void SetValue(string path, object value, RegistryFlags flags)
		{
			try
			{
				Write(path, value, null);
			}
			catch (Exception)
			{
				if ((flags & RegistryFlags.Optional) == 0)
					throw;
			}
		}

		public static void SetValue(string path, object value, int retries)
		{
			for (int i = 1; ; i++)
			{
				try
				{
					Write(path, value, null);
					return;
				}
				catch (Exception)
				{
					if (i >= retries)
						throw;
					Thread.Sleep(10);
				}
			}
		}

		/// <summary>An int stored as Binary is written as its four bytes.</summary>
		public static void SetValue(string path, object value, RegistryValueKind kind)
		{
			if (kind == RegistryValueKind.Binary && value is int)
				value = BitConverter.GetBytes((int) value);
			Write(path, value, kind);
		}

		private static void Write(string path, object value, RegistryValueKind? kind)
		{
			string key, name;
			RegistryKey root = Split(path, out key, out name);
			using (RegistryKey k = root.CreateSubKey(key))
			{
				if (value == null)
					k.DeleteValue(name, false);
				else if (kind.HasValue)
					k.SetValue(name, value, kind.Value);
				else if (value is int || value is bool)
					k.SetValue(name, Convert.ToInt32(value), RegistryValueKind.DWord);
				else
					k.SetValue(name, StringOps.ToString(value));
			}
		}
	}
}
