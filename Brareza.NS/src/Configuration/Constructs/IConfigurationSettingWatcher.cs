/*
 * Internal interface declaring a single Reset method for configuration setting watchers.
 */
namespace Brareza.NS.Configuration.Constructs
{
	internal interface IConfigurationSettingWatcher
	{
		void Reset();
	}
}
