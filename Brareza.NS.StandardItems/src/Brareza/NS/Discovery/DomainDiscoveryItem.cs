using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Utilities;

namespace Brareza.NS.Discovery
{
	/// <summary>
	/// The agent installation settings used when the agent is pushed to discovered computers:
	/// the account to push with, the server the agent reports to, and the install options.
	/// AdminAccountPassword is kept encrypted with the "NS.ClientCredentials" key.
	/// </summary>
	[Serializable]
	[Guid("7E41B2D3-6C58-4F0A-9A2E-3D5B8C1F6047")]
	public class DomainDiscoveryItem : Policy
	{
		public bool UseAdminAccount { get; set; }
		public string AdminAccountUserName { get; set; } = string.Empty;
		public string AdminAccountPassword { get; set; } = string.Empty;
		public bool UseAltrnativeServer { get; set; }
		public string AltrnativeServer { get; set; } = string.Empty;
		public bool UsePreconfig { get; set; }
		public bool ShowOnStartMenu { get; set; }
		public bool ShowTrayIcon { get; set; } = true;
		public bool ShowAddRemove { get; set; } = true;
		public bool DownloadFromClosestPackageServer { get; set; }
		public bool Force32bitInstall { get; set; }
		public bool UsePath { get; set; }
		public string InstallPath { get; set; } = string.Empty;
		public string AdditionalParams { get; set; } = string.Empty;
		public Guid NSConnectionProfile { get; set; }
		public bool RolloutServerCertificate { get; set; }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteStartElement("agentInstallation");
			Write(xmlBuilder, "useAdminAccount", UseAdminAccount);
			xmlBuilder.WriteElementString("adminAccountUserName", AdminAccountUserName);
			xmlBuilder.WriteElementString("adminAccountPassword", AdminAccountPassword);
			Write(xmlBuilder, "useAlternativeServer", UseAltrnativeServer);
			xmlBuilder.WriteElementString("alternativeServer", AltrnativeServer);
			Write(xmlBuilder, "usePreconfig", UsePreconfig);
			Write(xmlBuilder, "showOnStartMenu", ShowOnStartMenu);
			Write(xmlBuilder, "showTrayIcon", ShowTrayIcon);
			Write(xmlBuilder, "showAddRemove", ShowAddRemove);
			Write(xmlBuilder, "downloadFromClosestPackageServer", DownloadFromClosestPackageServer);
			Write(xmlBuilder, "force32bitInstall", Force32bitInstall);
			Write(xmlBuilder, "usePath", UsePath);
			xmlBuilder.WriteElementString("installPath", InstallPath);
			xmlBuilder.WriteElementString("additionalParams", AdditionalParams);
			xmlBuilder.WriteElementString("nsConnectionProfile", NSConnectionProfile.ToString("B"));
			Write(xmlBuilder, "rolloutServerCertificate", RolloutServerCertificate);
			xmlBuilder.WriteEndElement();
		}

		private static void Write(XmlTextWriter xmlBuilder, string name, bool value)
		{
			xmlBuilder.WriteElementString(name, value ? "true" : "false");
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode node = itemNode.SelectSingleNode("agentInstallation");
			if (node == null)
				return;
			UseAdminAccount = Read(node, "useAdminAccount", UseAdminAccount);
			AdminAccountUserName = XmlUtils.GetXmlNodeText(node, "adminAccountUserName", string.Empty);
			AdminAccountPassword = XmlUtils.GetXmlNodeText(node, "adminAccountPassword", string.Empty);
			UseAltrnativeServer = Read(node, "useAlternativeServer", UseAltrnativeServer);
			AltrnativeServer = XmlUtils.GetXmlNodeText(node, "alternativeServer", string.Empty);
			UsePreconfig = Read(node, "usePreconfig", UsePreconfig);
			ShowOnStartMenu = Read(node, "showOnStartMenu", ShowOnStartMenu);
			ShowTrayIcon = Read(node, "showTrayIcon", ShowTrayIcon);
			ShowAddRemove = Read(node, "showAddRemove", ShowAddRemove);
			DownloadFromClosestPackageServer = Read(node, "downloadFromClosestPackageServer", DownloadFromClosestPackageServer);
			Force32bitInstall = Read(node, "force32bitInstall", Force32bitInstall);
			UsePath = Read(node, "usePath", UsePath);
			InstallPath = XmlUtils.GetXmlNodeText(node, "installPath", string.Empty);
			AdditionalParams = XmlUtils.GetXmlNodeText(node, "additionalParams", string.Empty);
			NSConnectionProfile = new Guid(XmlUtils.GetXmlNodeText(node, "nsConnectionProfile", Guid.Empty.ToString()));
			RolloutServerCertificate = Read(node, "rolloutServerCertificate", RolloutServerCertificate);
		}

		private static bool Read(XmlNode node, string name, bool defaultValue)
		{
			return StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(node, name, defaultValue ? "true" : "false"));
		}
	}
}
