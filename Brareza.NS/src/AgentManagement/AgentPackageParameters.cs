using System;
using System.IO;
using System.Xml;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;

namespace Brareza.NS.AgentManagement
{
	// Options for building an agent package: encryption password, signing, the policy and
	// platform it is registered for, and custom agent install settings.
	[Serializable]
	public class AgentPackageParameters
	{
		public AgentPackageParameters()
		{
			PlatformType = "Windows";
			EncPassword = string.Empty;
			CertificateFilePath = string.Empty;
			PvkPassword = string.Empty;
			Thumbprint = string.Empty;
			AgentInstallSettingsXML = string.Empty;
		}

		public Guid PolicyGuid { get; set; }

		public string PlatformType { get; set; }

		public int MaxCertificatesToBeIssued { get; set; }

		public string EncPassword { get; set; }

		public bool SigningEnabled { get; set; }

		public string CertificateFilePath { get; set; }

		public string PvkPassword { get; set; }

		public string Thumbprint { get; set; }

		public string AgentInstallSettingsXML { get; set; }

		// The parameters stored with a package registration. Passwords are not written.
		public string GetParamsAsXML()
		{
			using (var sw = new StringWriter())
			{
				using (var xw = new XmlTextWriter(sw))
				{
					xw.WriteStartElement("packageParams");
					WriteXml(xw, null);
					xw.WriteEndElement();
				}
				return sw.ToString();
			}
		}

		// With a key, the passwords are written too, encrypted with it.
		internal void WriteXml(XmlTextWriter xw, SymmetricKeyInfo keyInfo)
		{
			xw.WriteElementString("policy", PolicyGuid.ToString());
			xw.WriteElementString("platform", PlatformType);
			xw.WriteElementString("maxCertificates", MaxCertificatesToBeIssued.ToString());
			xw.WriteElementString("signing", SigningEnabled.ToString());
			xw.WriteElementString("certificateFile", CertificateFilePath);
			xw.WriteElementString("thumbprint", Thumbprint);
			xw.WriteElementString("agentInstallSettings", AgentInstallSettingsXML);
			if (keyInfo != null)
			{
				if (!string.IsNullOrEmpty(EncPassword))
					xw.WriteElementString("encPassword", BasicCrypto.EncryptToBase64String(EncPassword, keyInfo));
				if (!string.IsNullOrEmpty(PvkPassword))
					xw.WriteElementString("pvkPassword", BasicCrypto.EncryptToBase64String(PvkPassword, keyInfo));
			}
		}

		internal static AgentPackageParameters FromXml(XmlNode node, SymmetricKeyInfo keyInfo)
		{
			string encPassword = XmlUtils.GetXmlNodeText(node, "encPassword", string.Empty);
			string pvkPassword = XmlUtils.GetXmlNodeText(node, "pvkPassword", string.Empty);
			int maxCertificates;
			bool signing;
			return new AgentPackageParameters
			{
				PolicyGuid = XmlUtils.GetXmlNodeGuid(node, "policy", Guid.Empty),
				PlatformType = XmlUtils.GetXmlNodeText(node, "platform", "Windows"),
				MaxCertificatesToBeIssued = int.TryParse(XmlUtils.GetXmlNodeText(node, "maxCertificates", "0"), out maxCertificates) ? maxCertificates : 0,
				SigningEnabled = bool.TryParse(XmlUtils.GetXmlNodeText(node, "signing", bool.FalseString), out signing) && signing,
				CertificateFilePath = XmlUtils.GetXmlNodeText(node, "certificateFile", string.Empty),
				Thumbprint = XmlUtils.GetXmlNodeText(node, "thumbprint", string.Empty),
				AgentInstallSettingsXML = XmlUtils.GetXmlNodeText(node, "agentInstallSettings", string.Empty),
				EncPassword = encPassword.Length == 0 ? encPassword : BasicCrypto.DecryptStringFromBase64String(encPassword, keyInfo),
				PvkPassword = pvkPassword.Length == 0 ? pvkPassword : BasicCrypto.DecryptStringFromBase64String(pvkPassword, keyInfo)
			};
		}
	}
}
