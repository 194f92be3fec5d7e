using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Serialization;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;
using Brareza.NS.ClientMessaging;
using Brareza.NS.Licensing;

namespace Brareza.NS.StandardItems.Messaging
{
	/// <summary>
	///	A base class that provides default implementation for doing things like
	///	licensing.
	/// </summary>
	[Guid("242FA97F-2375-4aec-A49C-36EDB79849F5")]
	public abstract class MessagingItem : Item, IItemMessaging
	{
		/// <summary>
		///	Does licensing.
		///	</summary>
		public bool LicenseCheckRequired
		{
			get
			{
				return m_bLicenseCheckRequired;
			}
			set
			{
				m_bLicenseCheckRequired = value;
			}
		}

		/// <summary>
		/// If LicenseCheckRequired is true, this method will request a license for this for a resource.
		/// </summary>
		/// <param name="resourceGuid"></param>
		/// <returns></returns>
		public virtual void OnLicenseCheck(Guid resourceGuid)
		{
			// Only request licenses when LicenseCheckRequired is true
			if (LicenseCheckRequired)
			{
				// Request a license
				try
				{
					// Request the license
					LicensingPolicy policy = LicensingPolicy.GetInstance(ProductGuid, ProductGuid);
					policy.RequestLicense(resourceGuid);
				}
				catch (Exception ex)
				{
					// Build a useful message indicating what happened
					string message = 
						String.Format(
							"InvSolnInventoryCaptureItem::OnLicenseCheck - " +
							"The specified resource failed to obtain a license (" +
							"Resource: {0}, " +
							"Product {1}, " +
							"Exception: {2}, " +
							"Exception Type: {3} )",
							resourceGuid.ToString(),
							this.ProductGuid.ToString(),
							ex.Message,
							ex.GetType().FullName);

					// Log that the license failed
					EventLog.ReportException(message, ex);

					// Rethrow the exception so the client knows why the fetch failed
					throw;
				}
			}
		}

		/// <summary>
		///	True when this item requires the client to be licensed for the product guid.
		///	</summary>
		protected bool				m_bLicenseCheckRequired			 = false;

		#region Constructors
		/// <summary>
		///	Initializes an instance of MessagingItem
		/// </summary>
		protected MessagingItem()
		{
		}
		#endregion

		#region IItemMessaging member
		/// <summary>
		///	When the item gets serialized, this method is called to serialize any non-standard properties
		///	since those properties are not automatically serialized.
		///	</summary>
		///	<param name="xmlBuilder">The document being constructed.  Add properties to the xml document
		///	with this parameter.</param>
		protected override void
		OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			// Add the licencse check requirement
			xmlBuilder.WriteElementString("licenseCheckRequired", Convert.ToString(LicenseCheckRequired).ToLower());
		}

		/// <summary>
		///	When the item gets deseriailzed, this method is called to deserialize any non-standard properties
		///	since those properties are not automatically deserialized.
		///	</summary>
		///	<param name="itemNode">The node for the item element.</param>
		protected override void
		OnFromXml(System.Xml.XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			// Get the license check requirement
			LicenseCheckRequired	= 
				Convert.ToBoolean(
					XmlUtils.GetXmlNodeText(itemNode, "licenseCheckRequired", LicenseCheckRequired.ToString()));
		}

		/// <summary>
		///	Called by the item framework to send the message to the item.
		///	</summary>
		/// <param name="message">Message for this item.</param>
		public virtual void
		OnMessage(string message)
		{
			OnClientMessage(new ClientMessage(message));
		}

		public virtual void OnMessageToDisabledItem(string message)
		{
			OnClientMessageToDisabledItem(new ClientMessage(message));
		}
		/// <summary>
		///	When the item gets a message, this method is called to handle it.
		///	</summary>
		///	<param name="message">The message sent to the item.</param>
		protected abstract void
		OnClientMessage(ClientMessage message);

		/// <summary>
		/// Called by the item framework to send the message to the disabled item.
		/// </summary>
		/// <param name="message">Message for this item.</param>
		protected virtual void OnClientMessageToDisabledItem(ClientMessage message)
		{ }
		#endregion
	}
}
