using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;

namespace Brareza.NS.AgentManagement
{
	// Item task that builds an agent package out of process of its caller; the caller polls the
	// task state for the TaskReturnResult.
	[Serializable]
	public abstract class BuildAgentPackageItemTask : Item, IItemTask
	{
		public enum PackageMode
		{
			kAgentHTTPPackage = 0,
			kAgentHTTPSPackage = 1,
			kAgentCEMPackage = 2
		}

		[Serializable]
		public class TaskReturnResult
		{
			public string PackageFilePath { get; set; }
			public DateTime PackageExpiry { get; set; }
			public string ErrorMessage { get; set; }
		}

		const string KeyName = "NS.AgentSettings";

		readonly List<InternetGatewayDetails> _gateways = new List<InternetGatewayDetails>();
		readonly GuidCollection _resourceTargets = new GuidCollection();
		readonly GuidCollection _organizationalGroups = new GuidCollection();

		public string SiteIdentifier { get; set; }
		public List<InternetGatewayDetails> Gateways { get { return _gateways; } }
		public GuidCollection ResourceTargets { get { return _resourceTargets; } }
		public GuidCollection OrganizationalGroups { get { return _organizationalGroups; } }
		public string AdditionalInstallParams { get; set; }
		public DateTime RequestedPackageExpiry { get; set; }
		public AgentPackageParameters PackageParams { get; set; }
		public PackageMode Mode { get; set; }

		// Builds the package and returns the package file path.
		protected abstract string BuildPackage(out DateTime packageExpiry);

		#region IItemTask Members

		public bool IsStoppable
		{
			get { return false; }
		}

		public object ExecuteTask(Hashtable taskArgs, ItemTaskState state)
		{
			var result = new TaskReturnResult { PackageFilePath = string.Empty, ErrorMessage = string.Empty };
			try
			{
				DateTime packageExpiry;
				result.PackageFilePath = BuildPackage(out packageExpiry);
				result.PackageExpiry = packageExpiry;
			}
			catch (Exception exc)
			{
				EventLog.ReportException("Failed to build agent package.", exc);
				result.ErrorMessage = exc.Message;
			}
			return result;
		}

		public void Stop()
		{
		}

		#endregion

		#region Item Members

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			SiteIdentifier = XmlUtils.GetXmlNodeText(itemNode, "site", string.Empty);
			AdditionalInstallParams = XmlUtils.GetXmlNodeText(itemNode, "additionalParams", string.Empty);
			Mode = (PackageMode)Enum.Parse(typeof(PackageMode), XmlUtils.GetXmlNodeText(itemNode, "mode", PackageMode.kAgentHTTPPackage.ToString()));
			long expiry;
			RequestedPackageExpiry = long.TryParse(XmlUtils.GetXmlNodeText(itemNode, "expiry", string.Empty), out expiry) ? DateTime.FromBinary(expiry) : DateTime.MaxValue;

			_gateways.Clear();
			foreach (XmlNode gateway in itemNode.SelectNodes("gateways/gateway"))
			{
				int port;
				_gateways.Add(new InternetGatewayDetails(XmlUtils.GetXmlNodeText(gateway, "@name", string.Empty),
					int.TryParse(XmlUtils.GetXmlNodeText(gateway, "@port", "0"), out port) ? port : 0));
			}

			_resourceTargets.Clear();
			foreach (XmlNode target in itemNode.SelectNodes("resourceTargets/guid"))
				_resourceTargets.Add(new Guid(target.InnerText));

			_organizationalGroups.Clear();
			foreach (XmlNode group in itemNode.SelectNodes("organizationalGroups/guid"))
				_organizationalGroups.Add(new Guid(group.InnerText));

			XmlNode paramsNode = itemNode.SelectSingleNode("packageParams");
			if (paramsNode != null)
			{
				using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(KeyName))
					PackageParams = AgentPackageParameters.FromXml(paramsNode, keyInfo);
			}
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);

			writer.WriteElementString("site", SiteIdentifier ?? string.Empty);
			writer.WriteElementString("additionalParams", AdditionalInstallParams ?? string.Empty);
			writer.WriteElementString("mode", Mode.ToString());
			writer.WriteElementString("expiry", RequestedPackageExpiry.ToBinary().ToString());

			writer.WriteStartElement("gateways");
			foreach (InternetGatewayDetails gateway in _gateways)
			{
				writer.WriteStartElement("gateway");
				writer.WriteAttributeString("name", gateway.Name);
				writer.WriteAttributeString("port", gateway.Port.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("resourceTargets");
			foreach (Guid target in _resourceTargets)
				writer.WriteElementString("guid", target.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("organizationalGroups");
			foreach (Guid group in _organizationalGroups)
				writer.WriteElementString("guid", group.ToString());
			writer.WriteEndElement();

			if (PackageParams != null)
			{
				writer.WriteStartElement("packageParams");
				using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(KeyName))
					PackageParams.WriteXml(writer, keyInfo);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
