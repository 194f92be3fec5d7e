namespace Brareza.NS.Configuration.Constructs
{
    public class BoolConfigurationSetting : ConfigurationSetting<bool>
    {
        public BoolConfigurationSetting(string name, bool defaultValue) : base(name, defaultValue)
        {
        }
    }
}
