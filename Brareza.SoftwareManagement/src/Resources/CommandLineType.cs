using System;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// A kind of command line (install, uninstall, repair...), stored as an item under the GUIDs of CommandLineTypes.
	/// </summary>
	[Serializable]
	public class CommandLineType : Item
	{
		public enum ClientDetectionCheckOptions
		{
			None,
			VerifyInstalled,
			AlwaysInstall
		}

		public ClientDetectionCheckOptions ClientDetectionCheck { get; set; }

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			ClientDetectionCheck = Helpers.ParseEnum(XmlUtils.GetXmlNodeText(itemNode, "clientDetectionCheck", ClientDetectionCheckOptions.None.ToString()), true, ClientDetectionCheckOptions.None);
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("clientDetectionCheck", ClientDetectionCheck.ToString());
		}
	}
}
