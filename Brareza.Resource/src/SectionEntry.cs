using System;

namespace Brareza.Resource
{
	/// <summary>
	/// A label and its value on a resource manager summary section.
	/// </summary>
	[Serializable]
	public class SectionEntry
	{
		private string m_label;
		private string m_value;

		public SectionEntry(string label, string value)
		{
			m_label = label;
			m_value = value;
		}

		public string Label
		{
			get { return m_label; }
		}

		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
	}
}
