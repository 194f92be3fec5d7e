using System;

namespace Brareza.LogViewer.Utility
{
	public static class TypeOps
	{
		public static bool IsSubclassOrEqual(Type type, Type baseType)
		{
			return type == baseType || type.IsSubclassOf(baseType);
		}
	}
}
