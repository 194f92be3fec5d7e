/*
 * Carries the guid of a deleted notification policy as a message, storing it in a
 * notificationPolicyGuid element after the base message content.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Messaging;


namespace Brareza.NS.StandardItems.NSMessaging
{
	/// <summary>
	///	Deleted Notification Policy NSMessage
	/// </summary>
	[Guid("C467EAD6-2924-4ab0-B954-2803C5420862")]
	public class NotificationPolicyDeletedMessage : NSMessage
	{
		private Guid m_NPGuid						= Guid.Empty;
	
		///  <summary>
		/// Constructor for NotificationPolicyDeletedMessage
		///  </summary>
		public NotificationPolicyDeletedMessage()
		{
		}
	
		/// <summary>
		/// Notification Policy Guid that was Deleted
		/// </summary>	
		public Guid NotificationPolicyGuid
		{
			get{return m_NPGuid;}
			set{m_NPGuid = value;}
		}
	
		protected override void OnFromXml(XmlElement xmlElement)
		{
			base.OnFromXml(xmlElement);
			this.m_NPGuid = 	new Guid (xmlElement.SelectSingleNode("notificationPolicyGuid").InnerText);

		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			// Written in braced "B" form, which the Guid constructor in OnFromXml accepts; reading
			// needs the element to be present as a direct child.
			xmlBuilder.WriteElementString("notificationPolicyGuid",this.m_NPGuid.ToString("B"));			
		}
	}
}
