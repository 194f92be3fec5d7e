using System;
using System.Collections;

namespace Brareza.Resource
{
	/// <summary>
	/// The "viewType" argument of resource pages: create a new resource or summarise one.
	/// </summary>
	public static class ResourceViews
	{
		public const string ViewType = "viewType";
		public const string ViewType_Create = "create";
		public const string ViewType_Summary = "summary";

		public static bool IsViewType_Create(Hashtable args)
		{
			return IsViewType(args, ViewType_Create);
		}

		public static bool IsViewType_Summary(Hashtable args)
		{
			return IsViewType(args, ViewType_Summary);
		}

		private static bool IsViewType(Hashtable args, string viewType)
		{
			return args != null && string.Equals(args[ViewType] as string, viewType, StringComparison.OrdinalIgnoreCase);
		}
	}
}
