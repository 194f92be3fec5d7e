using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Alvovio.Installation.Helpers;

namespace Alvovio.Installation.PlatformInterface.Licensing
{
    /// <summary>
    /// Licence details of the installed products, read from their licensing policies; reached by reflection.
    /// </summary>
    internal static class LicensingHelper
    {
        private static readonly string[] PolicyProperties = { "LicensingPolicyGuid", "LicenseGuid", "Status", "Expired", "ProductInUseCount" };

        /// <summary>
        /// One product element for each product guid, holding one license element for each of its licensing policies.
        /// </summary>
        public static string GetOfflineLicenseDetailsXML(IDictionary<Guid, IEnumerable> productPolicies)
        {
            Type policyType = Utils.BrarezaNS.GetType("Brareza.NS.Licensing.ILicensingPolicy", true);
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("licenses"));
            foreach (KeyValuePair<Guid, IEnumerable> product in productPolicies)
            {
                XmlElement productNode = (XmlElement)root.AppendChild(doc.CreateElement("product"));
                productNode.SetAttribute("guid", product.Key.ToString());
                if (product.Value == null)
                    continue;
                foreach (object policy in product.Value)
                {
                    XmlElement licenseNode = (XmlElement)productNode.AppendChild(doc.CreateElement("license"));
                    foreach (string name in PolicyProperties)
                    {
                        PropertyInfo property = policyType.GetProperty(name);
                        licenseNode.SetAttribute(char.ToLowerInvariant(name[0]) + name.Substring(1), Convert.ToString(property.GetValue(policy, null)));
                    }
                }
            }
            return doc.OuterXml;
        }
    }
}
