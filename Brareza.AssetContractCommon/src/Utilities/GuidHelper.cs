using System;
using System.Collections;
using System.Text;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Text forms of guid lists.
	/// </summary>
	public static class GuidHelper
	{
		/// <summary>
		/// The guids joined with commas.
		/// </summary>
		public static string GetGuidCollectionString(IEnumerable guids)
		{
			return GetGuidCollectionString(guids, ",");
		}

		public static string GetGuidCollectionString(IEnumerable guids, string separator)
		{
			StringBuilder text = new StringBuilder();
			foreach (object guid in guids)
			{
				if (text.Length > 0)
					text.Append(separator);
				text.Append(guid.ToString());
			}
			return text.ToString();
		}
	}
}
