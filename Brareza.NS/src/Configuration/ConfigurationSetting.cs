using System;

namespace Brareza.NS.Configuration
{
    /// <summary>
    /// A named core setting with a default, read through Core.Settings.
    /// </summary>
    public abstract class ConfigurationSetting
    {
        protected ConfigurationSetting(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ConfigurationSetting<T> : ConfigurationSetting
    {
        private readonly T _default;

        public ConfigurationSetting(string name, T defaultValue) : base(name)
        {
            _default = defaultValue;
        }

        public T Value
        {
            get { return Core.Settings.Get(Name, _default); }
            set { Core.Settings[Name] = value; }
        }
    }
}
