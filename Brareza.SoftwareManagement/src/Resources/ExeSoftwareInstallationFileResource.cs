using System;
using System.Diagnostics;
using System.IO;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.Resources
{
	[Serializable]
	public class ExeSoftwareInstallationFileResource : SoftwareInstallationFileResource
	{
		public ExeSoftwareInstallationFileResource() : base(ResourceTypes.ExeSoftwareInstallationFile)
		{
		}

		public ExeSoftwareInstallationFileResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

		public override bool IsSoftwareInstallationFile(string filename)
		{
			return string.Compare(Path.GetExtension(filename), ".exe", StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Adds the product name, company and version that the executable's version resource holds.
		/// </summary>
		public override ComponentDetails GetComponentDetails(string strFilePath)
		{
			ComponentDetails details = base.GetComponentDetails(strFilePath);
			if (!File.Exists(strFilePath))
				return details;
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(strFilePath);
			if (!string.IsNullOrEmpty(info.ProductName))
				details.Name = info.ProductName;
			details.CompanyName = info.CompanyName;
			details.Version = info.ProductVersion;
			return details;
		}
	}
}
