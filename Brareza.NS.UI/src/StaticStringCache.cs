/*
 * Exposes a single static StringDictionary, shared process-wide, with case-insensitive keys.
 */
using System.Collections.Specialized;
using System.Web;

namespace Brareza.NS.UI
{
	internal class StaticStringCache
	{
		public StaticStringCache()
		{
		}
		
		static public StringDictionary StringCache = new StringDictionary();
	}
}
