/*
 * Handler signature taking the sender and a ConfigurationSettingEventArgs for configuration
 * setting events.
 */
using System.Diagnostics.CodeAnalysis;

namespace Brareza.NS.Configuration
{
	[SuppressMessage("Microsoft.Design", "CA1003", Justification = "Breaking change to fix.")]
	public delegate void ConfigurationSettingEventHandler(object sender, ConfigurationSettingEventArgs args);
}
