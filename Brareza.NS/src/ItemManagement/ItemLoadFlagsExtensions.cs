namespace Brareza.NS.ItemManagement
{
	public static class ItemLoadFlagsExtensions
	{
		public static bool IsWriteable(this ItemLoadFlags flags)
		{
			return (flags & ItemLoadFlags.Writeable) != 0;
		}
	}
}
