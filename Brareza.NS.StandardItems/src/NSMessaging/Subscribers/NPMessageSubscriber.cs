using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
	/// <summary>
	/// A notification policy action: it is handed the NPMessage a policy raises together with
	/// that policy, and keeps its own settings as configuration XML.
	/// </summary>
	[Serializable]
	[Guid("2C4E8B61-5F0A-4D37-9E12-7B6A3C8D4F05")]
	public abstract class NPMessageSubscriber : NSMessageSubscriber
	{
		private bool m_enabled = true;

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		/// <summary>
		/// The action's own settings.
		/// </summary>
		public abstract string ConfigurationXml { get; set; }

		/// <summary>
		/// Throws when a setting the action needs is missing.
		/// </summary>
		public abstract void CheckMandatory();

		protected abstract void OnNPMessage(NotificationPolicy np, NPMessage msg);

		/// <summary>
		/// Hands a notification message to OnNPMessage with the policy named by its source; other
		/// messages, messages of a missing policy and a disabled action are skipped.
		/// </summary>
		public override void OnNSMessage(INSMessage message)
		{
			NPMessage npMessage = message as NPMessage;
			if (npMessage == null || !m_enabled)
				return;

			Guid policyGuid;
			if (!Guid.TryParse(npMessage.Source, out policyGuid))
				return;

			NotificationPolicy policy = Item.GetItem(policyGuid) as NotificationPolicy;
			if (policy != null)
				OnNPMessage(policy, npMessage);
		}

		protected override void OnSave(bool bExistingItem)
		{
			CheckMandatory();
			base.OnSave(bExistingItem);
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("enabled", m_enabled ? "true" : "false");
			writer.WriteStartElement("configurationXml");
			writer.WriteCData(ConfigurationXml);
			writer.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			m_enabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "enabled", "true"));
			string configuration = XmlUtils.GetXmlNodeText(itemNode, "configurationXml", string.Empty);
			if (configuration.Length > 0)
				ConfigurationXml = configuration;
		}
	}
}
