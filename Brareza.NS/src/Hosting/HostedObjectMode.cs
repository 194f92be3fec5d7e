/*
 * Internal hosting modes; SingleCall and Service share 0x02 and therefore compare equal.
 */
namespace Brareza.NS.Hosting
{
	internal enum HostedObjectMode
	{
		SingleCall = 0x02,
		Singleton = 0x01,
		Service = 0x02
	}
}
