using System;

namespace Brareza.NS.StandardItems.SiteServer
{
	/// <summary>
	/// The operating system of a computer that is a candidate for a site service, as handed to
	/// the selectors that choose where services are recreated.
	/// </summary>
	[Serializable]
	public class ClientOSInfo
	{
		public ClientOSInfo(Guid guid, string osName, string osVersion, int osPrimaryLanguage, int osSubLanguage, string systemType, string osRevision)
		{
			Guid = guid;
			OSName = osName;
			OSVersion = osVersion;
			OSPrimaryLanguage = osPrimaryLanguage;
			OSSubLanguage = osSubLanguage;
			SystemType = systemType;
			OSRevision = osRevision;
		}

		public Guid Guid { get; private set; }
		public string OSName { get; private set; }
		public string OSVersion { get; private set; }
		public int OSPrimaryLanguage { get; private set; }
		public int OSSubLanguage { get; private set; }
		public string SystemType { get; private set; }
		public string OSRevision { get; private set; }
	}
}
