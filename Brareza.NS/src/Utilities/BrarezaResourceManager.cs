using System;
using System.Globalization;
using System.Resources;
using Brareza.Common;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Resource manager for UI text; a key with no resource text answers with the key itself.
	/// </summary>
	public class BrarezaResourceManager : ResourceManager
	{
		public BrarezaResourceManager(Type resourceSource) : base(resourceSource)
		{
		}

		public static BrarezaResourceManager GetResourceManager()
		{
			return GetResourceManager(typeof(BrarezaResourceManager));
		}

		public static BrarezaResourceManager GetResourceManager(Type resourceSource)
		{
			return new BrarezaResourceManager(resourceSource);
		}

		public override string GetString(string name, CultureInfo culture)
		{
			string text = null;
			try
			{
				text = base.GetString(name, culture);
			}
			catch (MissingManifestResourceException)
			{
			}
			return text ?? name;
		}

		/// <summary>
		/// The text of the key, escaped for where it is written (a script literal, HTML, a query string...).
		/// </summary>
		public string GetString(string name, EscapeFor escapeFor)
		{
			return Escaping.Escape(GetString(name), escapeFor);
		}
	}
}
