/*
 * Turns a licensing policy into a productLicenseInfo XML element, and reads that element back into
 * a read-only ProductLicenseInfo snapshot. SerializeToXml writes the child elements, and
 * ProductLicenseInfo.DeserializeFromXml reads the same element names. When the name or instances
 * elements are absent, the reader fills those fields through a caller-supplied findLicense
 * callback. Wrap adapts an arbitrary object to ILicensingPolicy by reading its properties through
 * reflection by name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;
using System.Linq;

namespace Brareza.NS.Licensing
{
    public partial class LicensingPolicy
    {
        /// <summary>
        /// The in-use count for the license comes from the caller, while the per-product count
        /// comes from lp.ProductInUseCount; the optional date elements depend on the sentinel
        /// checks below.
        /// </summary>
        public static void SerializeToXml(XmlTextWriter writer, ILicensingPolicy lp, Guid productGuid, int licenseInUseCount)
        {
            ILicense license = lp.License;
            writer.WriteStartElement("productLicenseInfo");
            writer.WriteElementString("licensingPolicyGuid", lp.LicensingPolicyGuid.ToString());
            writer.WriteElementString("productGuid", productGuid.ToString());
            writer.WriteElementString("licenseGuid", lp.LicenseGuid.ToString());
            // True for Trial, for ExtendedTrial, or when the Trial flag is set. It is lowered to
            // "true"/"false", and the reader maps it back only to Trial or Full.
            writer.WriteElementString("isTrial", (license.LicenseType == LicenseType.Trial || license.LicenseType == LicenseType.ExtendedTrial || license.Trial).ToString(CultureInfo.InvariantCulture).ToLower());
            writer.WriteElementString("issuedLicenseCount", license.Count.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("licenseInUseCount", licenseInUseCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("licenseInUseCountForProduct", lp.ProductInUseCount.ToString(CultureInfo.InvariantCulture));
            // Both locals start as the sentinels and are replaced only by real dates, so the
            // comparisons below decide which optional elements appear.
            DateTime aup = License.NoAupDate;
            DateTime term = License.NoTerminationDate;

            if (license.AupDate != License.NoAupDate)
            {
                aup = license.AupDate;
            }

            if (license.TerminationDate != License.NoTerminationDate)
            {
                term = license.TerminationDate;
            }

            // Always written, using the aup date if set, else the termination date, else
            // DateTime.MaxValue. For example, a license with no aup date but a termination date
            // gets that termination date here. WriteRaw emits the formatted text unescaped.
            writer.WriteStartElement("aupExpiryDate");
            if (License.NoAupDate != aup)
            {
                writer.WriteRaw(aup.ToString(License.strLicenseDateFormat));
            }
            else if (License.NoTerminationDate != term)
            {
                writer.WriteRaw(term.ToString(License.strLicenseDateFormat));
            }
            else
            {
                writer.WriteRaw(DateTime.MaxValue.ToString(License.strLicenseDateFormat));
            }
            writer.WriteEndElement();

            // The two dates are written only when set; the reader turns an absent element into a
            // null DateTime?.
            if (License.NoAupDate != aup)
            {
                writer.WriteElementString("aupDate", aup.ToString(License.strLicenseDateFormat));
            }

            if (License.NoTerminationDate != term)
            {
                writer.WriteElementString("terminationDate", term.ToString(License.strLicenseDateFormat));
            }
            writer.WriteElementString("status", lp.Status.ToString());
            writer.WriteElementString("licenseType", lp.License.LicenseType.ToString());
            writer.WriteElementString("licenseAllowUpgrade", lp.License.AllowUpgrade.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("licenseNotBefore", lp.License.NotBefore.ToString(License.strLicenseDateFormat));
            writer.WriteElementString("licenseName", lp.License.ProductName.ToString(CultureInfo.InvariantCulture));
            // Each instance writes its own XML inside licenseInstances; the reader rebuilds one
            // LicenseInstance.FromXml per child node.
            writer.WriteStartElement("licenseInstances");
            foreach (ILicenseInstance instance in license.LicenseInstances)
            {
                instance.ToXml(writer);
            }
            writer.WriteEndElement();
            // Closes licenseInstances, then productLicenseInfo, matching the two open
            // WriteStartElement calls.
            writer.WriteEndElement();
        }

        /// <summary>
        /// The private constructor and private setters mean instances come only from
        /// DeserializeFromXml and are not changed afterwards.
        /// </summary>
        public class ProductLicenseInfo
        {
            public Guid LicensingPolicyGuid { get; private set; }
            public Guid ProductGuid { get; private set; }
            public Guid LicenseGuid { get; private set; }

            public string LicenseName { get; private set; }
            public int IssuedLicenseCount { get; private set; }
            public int LicenseInUseCount { get; private set; }
            public int LicenseInUseCountForProduct { get; private set; }
            public DateTime AupExpiryDate { get; private set; }
            public DateTime? AupDate { get; private set; }
            public DateTime? TerminationDate { get; private set; }
            public LicensePolicyStatus Status { get; private set; }
            public LicenseType Type { get; private set; }
            public DateTime? IssuedDate { get; private set; }
            public bool AllowUpgrade { get; private set; }
            public ILicenseInstance[] LicenseInstances { get; private set; }

            private ProductLicenseInfo()
            {
            }

            /// <summary>
            /// Returns null unless node is a productLicenseInfo element; the name is matched
            /// ignoring case. Guid.Parse throws on text that is not a GUID, so malformed id
            /// elements fail the whole read.
            /// </summary>
            public static ProductLicenseInfo DeserializeFromXml(XmlNode node, Func<Guid, ILicense> findLicense)
            {
                if (node != null && node.Name.Equals("productLicenseInfo", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Type comes from isTrial alone and AllowUpgrade defaults to true; both are
                    // overwritten below when licenseName or a found license supplies them.
                    var result = new ProductLicenseInfo
                    {
                        LicensingPolicyGuid = Guid.Parse(LicenseUtil.GetNodeValue<string>(node, "licensingPolicyGuid")),
                        ProductGuid = Guid.Parse(LicenseUtil.GetNodeValue<string>(node, "productGuid")),
                        LicenseGuid = Guid.Parse(LicenseUtil.GetNodeValue<string>(node, "licenseGuid")),
                        Type = LicenseUtil.GetNodeValue<bool>(node, "isTrial") ? LicenseType.Trial : LicenseType.Full,
                        IssuedLicenseCount = LicenseUtil.GetNodeValue<int>(node, "issuedLicenseCount"),
                        LicenseInUseCount = LicenseUtil.GetNodeValue<int>(node, "licenseInUseCount"),
                        LicenseInUseCountForProduct = LicenseUtil.GetNodeValue<int>(node, "licenseInUseCountForProduct"),
                        AupExpiryDate = LicenseUtil.GetDateTime(node, "aupExpiryDate", DateTime.MaxValue),
                        AupDate = LicenseUtil.GetDateTime(node, "aupDate"),
                        AllowUpgrade = true,
                        TerminationDate = LicenseUtil.GetDateTime(node, "terminationDate"),
                        Status = LicenseUtil.GetEnumValue<LicensePolicyStatus>(node, "status")
                    };
                    // These let both fallbacks share one license lookup, so findLicense runs at
                    // most once per call.
                    ILicense license = null;
                    bool findLicenseInvoked = false;
                    XmlNode nameNode = node.SelectSingleNode("licenseName");
                    // With licenseName present, the descriptive fields come from the XML.
                    // Otherwise the license is looked up by LicenseGuid, and a null result leaves
                    // LicenseName and IssuedDate null and keeps the isTrial-based type.
                    if (nameNode != null)
                    {
                        result.LicenseName = nameNode.InnerText;
                        result.Type = LicenseUtil.GetEnumValue<LicenseType>(node, "licenseType");
                        result.IssuedDate = LicenseUtil.GetDateTime(node, "licenseNotBefore");
                        result.AllowUpgrade = LicenseUtil.GetNodeValue<bool>(node, "licenseAllowUpgrade");
                    }
                    else if (findLicense != null)
                    {
                        findLicenseInvoked = true;
                        license = findLicense(result.LicenseGuid);
                        if (license != null)
                        {
                            result.LicenseName = license.ProductName;
                            result.Type = license.LicenseType;
                            result.IssuedDate = license.NotBefore;
                            result.AllowUpgrade = license.AllowUpgrade;
                        }
                    }

                    // Instances come from the XML when licenseInstances exists, otherwise from the
                    // looked-up license. Example: XML with licenseName but no licenseInstances
                    // makes its first and only callback call here.
                    XmlNode instancesNode = node.SelectSingleNode("licenseInstances");
                    if (instancesNode != null)
                    {
                        result.LicenseInstances = instancesNode.ChildNodes.Cast<XmlNode>().Select(n => LicenseInstance.FromXml(n)).ToArray();
                    }
                    else if (findLicense != null)
                    {
                        if (!findLicenseInvoked)
                        {
                            license = findLicense(result.LicenseGuid);
                        }

                        if (license != null)
                        {
                            result.LicenseInstances = license.LicenseInstances;
                        }
                    }

                    // LicenseInstances is never null on return; with no source it is an empty
                    // array.
                    if (result.LicenseInstances == null)
                    {
                        result.LicenseInstances = new ILicenseInstance[0];
                    }

                    return result;
                }

                return null;
            }
        }

        /// <summary>
        /// Nothing about oldLp is checked here. A missing property, or one of another type, fails
        /// only when the matching wrapper member is read.
        /// </summary>
        public static ILicensingPolicy Wrap(object oldLp)
        {
            return new LicensingPolicyWrapper(oldLp);
        }

        /// <summary>
        /// Each forwarded member looks its property up by name on every read, so it always reflects
        /// the wrapped object's current value.
        /// </summary>
        private class LicensingPolicyWrapper : ILicensingPolicy, IDisposable
        {
            private readonly object _oldLp;

            public LicensingPolicyWrapper(object oldLp)
            {
                _oldLp = oldLp;
            }

            public void Dispose()
            {
            }

            public Guid LicensingPolicyGuid
            {
                // The unboxing cast needs the underlying property to be exactly Guid, otherwise it
                // throws InvalidCastException.
                get { return (Guid)_oldLp.GetType().GetProperty("LicensingPolicyGuid").GetValue(_oldLp); }
            }

            public Guid LicenseGuid
            {
                get { return (Guid)_oldLp.GetType().GetProperty("LicenseGuid").GetValue(_oldLp); }
            }

            public int ProductInUseCount
            {
                get { return 0; }
            }

            /// <summary>
            /// Checks run in order, and the first match wins: a license status other than Ok gives
            /// Invalid, a NotBefore later than local now gives Invalid, and the wrapped Expired
            /// flag gives Expired. So a license that is not yet valid reports Invalid even if it is
            /// also expired.
            /// </summary>
            public LicensePolicyStatus Status
            {
                get
                {
                    LicensePolicyStatus result = LicensePolicyStatus.Ok;
                    if (LicenseStatus.Ok != License.Status)
                        result = LicensePolicyStatus.Invalid;
                    else if (License.NotBefore.CompareTo(DateTime.Now) > 0)
                        result = LicensePolicyStatus.Invalid;
                    else if (Expired)
                        result = LicensePolicyStatus.Expired;
                    return result;
                }
            }

            public bool Expired
            {
                get { return (bool)_oldLp.GetType().GetProperty("Expired").GetValue(_oldLp); }
            }

            public bool AllowUpgrade
            {
                get { return (bool)_oldLp.GetType().GetProperty("AllowUpgrade").GetValue(_oldLp); }
            }

            public int AllowedTrialDays
            {
                get { return (int)_oldLp.GetType().GetProperty("AllowedTrialDays").GetValue(_oldLp); }
            }

            public int AllowedTrialLicenses
            {
                get { return (int)_oldLp.GetType().GetProperty("AllowedTrialLicenses").GetValue(_oldLp); }
            }

            public ILicense License
            {
                // The full name is required because this property, also named License, hides the
                // License class inside the wrapper. Each read wraps the underlying value again.
                get { return Brareza.NS.Licensing.License.Wrap(_oldLp.GetType().GetProperty("License").GetValue(_oldLp)); }
            }

            public void RequestLicense(Guid resourceGuid)
            {
            }

            public void ReclaimLicense(Guid resourceGuid)
            {
            }

            public bool IsInUseLicense(Guid resourceGuid)
            {
                return true;
            }

            public IList<Guid> InUseLicenses()
            {
                return null;
            }

            public void OnProductConfigure()
            {
            }

            public void OnProductUnConfigure()
            {
            }

            public void Synchronize()
            {
            }

            public ILicenseProvider LicenseProvider
            {
                get { return null; }
            }

        }
    }
}
