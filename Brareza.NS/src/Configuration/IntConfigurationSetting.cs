namespace Brareza.NS.Configuration
{
    public class IntConfigurationSetting : ConfigurationSetting<int>
    {
        public IntConfigurationSetting(string name, int defaultValue) : base(name, defaultValue)
        {
        }
    }
}
