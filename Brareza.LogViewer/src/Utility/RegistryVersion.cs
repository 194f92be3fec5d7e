using System;

namespace Brareza.LogViewer.Utility
{
	/// <summary>
	/// A product version read from a registry value; 0.0 when it is missing or unreadable.
	/// </summary>
	public class RegistryVersion
	{
		public readonly string Path;
		private Version _version;

		public RegistryVersion(string path)
		{
			Path = path;
		}

		public Version Version
		{
			get
			{
				if (_version == null)
				{
					Version v;
					_version = Version.TryParse(RegistryOps.GetString(Path, string.Empty), out v) ? v : new Version(0, 0);
				}
				return _version;
			}
		}
	}
}
