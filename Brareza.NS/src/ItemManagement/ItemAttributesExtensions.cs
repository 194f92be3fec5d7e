namespace Brareza.NS.ItemManagement
{
	// Tests of single item attribute flags.
	public static class ItemAttributesExtensions
	{
		public static bool IsHidden(this ItemAttributes attributes)
		{
			return (attributes & ItemAttributes.Hidden) != 0;
		}

		public static bool IsSystem(this ItemAttributes attributes)
		{
			return (attributes & ItemAttributes.System) != 0;
		}

		public static bool IsReadonly(this ItemAttributes attributes)
		{
			return (attributes & ItemAttributes.Readonly) == ItemAttributes.Readonly;
		}

		public static bool IsNoReplication(this ItemAttributes attributes)
		{
			return (attributes & ItemAttributes.NoReplication) != 0;
		}
	}
}
