using System;

namespace Brareza.NS.Configuration
{
	/// <summary>
	/// Provides extra information and context about changing settings.
	/// </summary>
	public class ConfigurationSettingEventArgs : EventArgs
	{
		/// <summary>
		/// Readonly fields mean every handler sees the same setting, value and version, fixed when
		/// the args were built.
		/// </summary>
		private readonly string _settingName;
		private readonly object _value;
		private readonly long _version;

		/// <summary>
		/// Internal, so only code in this assembly can create these args.
		/// </summary>
		internal ConfigurationSettingEventArgs(string settingName, object value, long version)
		{
			_settingName = settingName;
			_value = value;
			_version = version;
		}
		/// <summary>
		/// The name of the setting that has been updated.
		/// </summary>
		public string SettingName
		{
			get { return _settingName; }
		}
		/// <summary>
		/// The knew value of the setting.
		/// </summary>
		public object Value
		{
			get { return _value; }
		}
		/// <summary>
		/// The updated, for this instance, configuration version.
		/// </summary>
		public long Version
		{
			get { return _version; }
		}
	}
}
