using System;
using System.Xml;

namespace Brareza.NS.Licensing
{
	public abstract partial class LicensingPolicy
	{
		/// <summary>
		/// A policy that describes itself by its settings document (xmlData with licenseGuid); the product guid
		/// stands for the policy guid, as for older policies written without one.
		/// </summary>
		protected LicensingPolicy(Guid productGuid)
		{
			_productGuid = productGuid;
			_licensingPolicyGuid = productGuid;
			_licenseGuid = new Guid(XmlSettingsDocument.SelectSingleNode("/xmlData/licenseGuid").InnerText);
		}

		/// <summary>
		/// The settings document of a policy built from its product guid alone.
		/// </summary>
		public virtual XmlDocument XmlSettingsDocument
		{
			get { return null; }
		}
	}
}
