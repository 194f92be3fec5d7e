using System;
using System.Collections.Generic;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The web server's cache of users' personalization settings, by object ID, so settings read once skip the database.
	/// </summary>
	public static class CoreWebService
	{
		private static readonly Dictionary<string, personalizationHelper> s_settings = new Dictionary<string, personalizationHelper>();

		public static bool Contains( string objectId )
		{
			lock ( s_settings )
				return s_settings.ContainsKey( objectId );
		}

		public static object Retrieve( string objectId )
		{
			lock ( s_settings )
			{
				personalizationHelper settings;
				return s_settings.TryGetValue( objectId, out settings ) ? settings : null;
			}
		}

		public static void Add( string objectId, string user, object settings )
		{
			lock ( s_settings )
				s_settings[objectId] = new personalizationHelper( objectId, user, settings );
		}
	}
}
