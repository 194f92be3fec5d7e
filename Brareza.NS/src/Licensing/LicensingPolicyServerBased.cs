using System;
using System.Xml.XPath;
using Brareza.NS.Configuration;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// One licence for each server running the product: synchronizing asks a licence for this server's resource.
	/// </summary>
	public class LicensingPolicyServerBased : LicensingPolicy
	{
		public LicensingPolicyServerBased(Guid productGuid, XPathNavigator document)
			: base(productGuid, document)
		{
		}

		public override void Synchronize()
		{
			base.Synchronize();
			Guid server = Core.NSResourceGuid;
			if (server == Guid.Empty || IsInUseLicense(server))
				return;
			try
			{
				RequestLicense(server);
			}
			catch (Brareza.NS.Exceptions.BrireRenException)
			{
			}
		}
	}
}
