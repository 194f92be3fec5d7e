/*
 * Turns a column name into display text by looking up the key "column." plus the name, first in a
 * string set chosen by BaseGuid and then in the fallback string set, and returns the raw name if
 * neither set has a usable entry. Both string sets are loaded lazily on first use and cached.
 * Setting BaseGuid clears the cached base set so the next lookup reloads it for the new guid.
 */
using System;

using Brareza.NS.Utilities;
using Brareza.NS.Configuration;

namespace Brareza.NS.UI.Controls
{
	public class ColumnLocalizer
	{
		public const string ColumnLocalizationPrefix = "column.";
		private Guid m_baseGuid = Core.NSLocalizationFallbackGuid;

		public Guid BaseGuid
		{
			get { return m_baseGuid; }
			set { m_baseStringSet = null; m_baseGuid = value; }
		}
		
		private StringSet m_fallBackStringSet;
		private StringSet m_baseStringSet;

		#region Public Methods/Properties

		public string LocaliseColumnName(string columnName)
		{
			// do we have a localisation interface?
			if (m_baseStringSet == null && BaseGuid != System.Guid.Empty && BaseGuid != Core.NSLocalizationFallbackGuid)
			{
				// An empty or fallback BaseGuid skips the base set entirely, so lookups go
				// straight to the fallback set. If GetStringSet returns null, the load is
				// attempted again on the next call.
				m_baseStringSet = StringManager.GetStringSet(BaseGuid);
			}
			
			// take the first from the base or default
			string columnLocalized = null;
			if (m_baseStringSet != null)
			{
				columnLocalized = m_baseStringSet[ColumnLocalizationPrefix + columnName];
			}
			// take the second from the fallback
			if (columnLocalized == null || columnLocalized.StartsWith(ColumnLocalizationPrefix))
			{
				if (m_fallBackStringSet == null)
				{
					m_fallBackStringSet = StringManager.GetStringSet(Core.NSLocalizationFallbackGuid);
				}
				if (m_fallBackStringSet != null)
				{
					columnLocalized = m_fallBackStringSet[ColumnLocalizationPrefix + columnName];
				}
			}
			
			// if null or localisation prefix is still there
			if (columnLocalized == null || columnLocalized.StartsWith(ColumnLocalizationPrefix))
			{
				// For example, "Size" with no usable entry in either set comes back as "Size",
				// unchanged.
				columnLocalized = columnName;
			}

			return columnLocalized;
		}
		#endregion
	}

}
