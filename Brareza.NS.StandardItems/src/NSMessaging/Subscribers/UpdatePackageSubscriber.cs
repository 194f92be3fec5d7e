/*
 * On each message, ignoring its contents, the subscriber loads the package named by PackageGuid
 * and passes it to the distribution point management routine.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.Common;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SoftwareDelivery;

namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
	[Serializable]
	[Guid("D690DD15-8BF7-402d-8F9D-2E9152AE2C11")]
	public class UpdatePackageSubscriber : NSMessageSubscriber
	{
		private Guid m_guidPackage;
		
		public UpdatePackageSubscriber() {}

		public Guid PackageGuid
		{
			get { return m_guidPackage; }
			set { m_guidPackage = value; }
		}
		
		public override void OnNSMessage(INSMessage message)
		{
			// The item is loaded with security checks ignored; the as-cast gives null when the
			// GUID is not a PackageItem.
			SWDSupport.ManageDistributionPoints(Item.GetItem(m_guidPackage, ItemLoadFlags.IgnoreSecurity) as PackageItem);
		}
	}
}
