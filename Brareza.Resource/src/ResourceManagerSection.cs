using System;

namespace Brareza.Resource
{
	/// <summary>
	/// One headed section of a resource manager summary page: its entries and its image.
	/// </summary>
	[Serializable]
	public class ResourceManagerSection
	{
		private string m_heading;
		private SectionEntry[] m_sectionEntries;
		private string m_imageUrl;

		public ResourceManagerSection(string heading, SectionEntry[] sectionEntries, string imageUrl)
		{
			m_heading = heading;
			m_sectionEntries = sectionEntries;
			m_imageUrl = imageUrl;
		}

		public string Heading
		{
			get { return m_heading; }
		}

		public SectionEntry[] SectionEntries
		{
			get { return m_sectionEntries; }
		}

		public string ImageUrl
		{
			get { return m_imageUrl; }
		}
	}
}
