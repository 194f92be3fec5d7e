using System;
using System.Xml.XPath;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Licences held by users while they use the product; a user asks for one (RequestLicense) and gives it back (ReclaimLicense).
	/// </summary>
	public class LicensingPolicyConcurrentUserBased : LicensingPolicy
	{
		public LicensingPolicyConcurrentUserBased(Guid productGuid, XPathNavigator document)
			: base(productGuid, document)
		{
		}
	}
}
