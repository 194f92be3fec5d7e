/*
 * Product batch configuration modes; Default is 0, the value an unset field holds.
 */
namespace Brareza.NS.Installation
{
	public enum ConfigureProductBatchMode
	{
		Default = 0,

		Upgrade = 1,

		Reconfigure = 2
	}
}
