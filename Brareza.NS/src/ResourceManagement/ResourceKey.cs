using System;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// A named value that identifies a resource (e.g. "name.domain" = "JDOE.CORP").
	/// </summary>
	[Serializable]
	public class ResourceKey
	{
		private string m_name;
		private string m_value;

		public ResourceKey()
		{
		}

		public ResourceKey(string name, string value)
		{
			m_name = name;
			m_value = value;
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
	}
}
