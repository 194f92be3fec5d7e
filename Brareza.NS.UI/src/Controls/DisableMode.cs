/*
 * Three disable settings, where Auto is the default value zero.
 */
namespace Brareza.NS.UI.Controls
{
	public enum DisableMode
	{
		Auto,
		On,
		Off
	}
}
