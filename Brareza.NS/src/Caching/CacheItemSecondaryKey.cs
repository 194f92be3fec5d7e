using System;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// A secondary key can be any user-defined key.  It consists of a name that identifies
	/// the type of key and a value.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class CacheItemSecondaryKey
	{
		/// <summary>
		/// Both the name and the value start as empty strings rather than null.
		/// </summary>
		string m_keyName = string.Empty;
		string m_keyValue = string.Empty;

		public CacheItemSecondaryKey()
		{
		}

		public string KeyName
		{
			get
			{
				return m_keyName;
			}
			set
			{
				m_keyName = value;
			}
		}
		
		public string KeyValue
		{
			get
			{
				return m_keyValue;
			}
			set
			{
				m_keyValue = value;
			}
		}

	}
}
