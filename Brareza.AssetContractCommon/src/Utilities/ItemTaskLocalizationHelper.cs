using System.Web;
using System.Globalization;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.UI.Controls;

using CMDBResources = Brareza.Resource;

namespace Brareza.AssetContractCommon.Utilities
{
	public class ItemTaskLocalizationHelper
	{
		public const string cInfo = "Locale";

		/// <summary>
		/// Use this method to obtain the UI Culture for an IteamTask.
		/// </summary>
		/// <param name="itemTaskGuid"></param>
		/// <returns>CultureInfo</returns>
		public static CultureInfo GetItemTaskUICulture(string itemTaskGuid, string key)
		{
			// The cache is scoped by item task Guid, so the same key can hold a different culture
			// for each task.
			GlobalCacheImp cache = new GlobalCacheImp(itemTaskGuid);
			// The cast returns null when nothing is stored under the key, and it throws if the
			// stored value is not a CultureInfo.
			return (CultureInfo) cache[key];
		}

		/// <summary>
		/// Use this method to set the UI Culture for an IteamTask.
		/// </summary>
		/// <param name="itemTaskGuid"></param>
		/// <param name="currentUICulture"></param>
		public static void SetCurrentLocalGlobalCache(string itemTaskGuid, string key, CultureInfo currentUICulture)
		{
			GlobalCacheImp cache = new GlobalCacheImp(itemTaskGuid);
			cache.Add(key, currentUICulture);
		}
	}
}
