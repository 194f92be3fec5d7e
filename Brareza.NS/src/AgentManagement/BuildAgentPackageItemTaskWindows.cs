using System;

namespace Brareza.NS.AgentManagement
{
	// Builds the Windows agent package: the install XML, then the packaged executable.
	[Serializable]
	[System.Runtime.InteropServices.Guid("fce8edaa-3535-4b06-b41c-00ac39788f3e")]
	public class BuildAgentPackageItemTaskWindows : BuildAgentPackageItemTask
	{
		protected override string BuildPackage(out DateTime packageExpiry)
		{
			Guid packageID;
			string installXML;
			string createDir = AgentPackageBuilder.BuildSitePackageXml(Mode, SiteIdentifier, Gateways, ResourceTargets, OrganizationalGroups,
				AdditionalInstallParams, RequestedPackageExpiry, PackageParams, out packageExpiry, out packageID, out installXML);

			return AgentPackageBuilder.BuildSitePackageFileWindows(Mode, SiteIdentifier, createDir, PackageParams ?? new AgentPackageParameters());
		}
	}
}
