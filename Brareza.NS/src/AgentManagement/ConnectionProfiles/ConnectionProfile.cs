using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.AgentManagement.ConnectionProfiles
{
    // How agents reach a server: the http/https host names (FQDN[:port], ';'-separated), the
    // resource path, the SSL certificates to trust and, for CEM packages, the gateway data.
    [Serializable]
    [Guid("2d779b0a-2277-4598-b3fe-44f4d404e6bf")]
    public class ConnectionProfile : Item
    {
        [Flags]
        public enum ConnectionOptions
        {
            kNone = 0x0000,
            kHTTP = 0x0001,
            kHTTPs = 0x0002,
            kHTTPS = kHTTPs,
            kCertificate = 0x0004,
            kLogging = 0x0008,
            kCEM = 0x0010,
            kBootStrap = 0x0020,
            kOnClientConfig = 0x0040,
            kPkgSvrOnClient = 0x0080,
            kIncludedAlways = kLogging | kBootStrap
        }

        List<string> _sslCertificate = new List<string>();

        public ConnectionProfile()
        {
            Enabled = true;
            HTTP_FQDNs = string.Empty;
            HTTPS_FQDNs = string.Empty;
            ResourceFraction = string.Empty;
            CEMGateways = new List<InternetGatewayDetails>();
            CEMAgentSiteCertificate = new List<string>();
        }

        public bool Enabled { get; set; }
        public bool HTTPConnection { get; set; }
        public bool HTTPSConnection { get; set; }
        public string HTTP_FQDNs { get; set; }
        public string HTTPS_FQDNs { get; set; }
        public string ResourceFraction { get; set; }
        public List<string> SSLCertificate { get { return _sslCertificate; } }

        public bool ContainsCEMData { get; set; }
        public string CEMTempNSCertificate { get; set; }
        public string CEMTempGWCertificate { get; set; }
        public List<InternetGatewayDetails> CEMGateways { get; set; }
        public List<string> CEMAgentSiteCertificate { get; set; }

        // The transports this profile offers.
        public ConnectionOptions NSConnectionTypes
        {
            get
            {
                ConnectionOptions options = ConnectionOptions.kNone;
                if (HTTPConnection)
                    options |= ConnectionOptions.kHTTP;
                if (HTTPSConnection)
                    options |= ConnectionOptions.kHTTPs;
                return options;
            }
        }

        // Takes the transport, host and port, and resource path of the URL into the profile.
        public void FillProfileFromUri(Uri uri)
        {
            string host = uri.Host + ":" + uri.Port;
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                HTTPSConnection = true;
                HTTPS_FQDNs = host;
            }
            else
            {
                HTTPConnection = true;
                HTTP_FQDNs = host;
            }
            ResourceFraction = uri.AbsolutePath.Trim('/');
        }

        static string FirstHost(string fqdns)
        {
            string[] hosts = (fqdns ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return hosts.Length == 0 ? string.Empty : hosts[0].Trim();
        }

        string BuildUrl(string scheme, string fqdns)
        {
            string host = FirstHost(fqdns);
            return host.Length == 0 ? string.Empty : scheme + "://" + host + "/" + ResourceFraction.TrimStart('/');
        }

        // Writes the profile as agents read it, limited to what the options ask for.
        public void OnToXml(ref XmlTextWriter xw, ConnectionOptions options)
        {
            xw.WriteStartElement("nsconnectionProfile");
            xw.WriteAttributeString("role", (options & ConnectionOptions.kPkgSvrOnClient) != 0 ? "pkgsvr" : "ns");
            if ((options & ConnectionOptions.kOnClientConfig) != 0)
                xw.WriteAttributeString("clientConfig", bool.TrueString);

            xw.WriteStartElement("connectionProfile");
            xw.WriteAttributeString("guid", Guid.ToString());
            xw.WriteAttributeString("name", Name ?? string.Empty);
            if ((options & ConnectionOptions.kLogging) != 0)
                xw.WriteAttributeString("logging", bool.TrueString);
            if ((options & ConnectionOptions.kBootStrap) != 0)
                xw.WriteAttributeString("bootstrap", bool.TrueString);

            if ((options & ConnectionOptions.kHTTP) != 0 && HTTPConnection)
                xw.WriteElementString("httpUrl", BuildUrl("http", HTTP_FQDNs));
            if ((options & ConnectionOptions.kHTTPs) != 0 && HTTPSConnection)
                xw.WriteElementString("httpsUrl", BuildUrl("https", HTTPS_FQDNs));

            if ((options & ConnectionOptions.kCertificate) != 0)
                WriteCertificates(xw, "certificates", _sslCertificate);

            if ((options & ConnectionOptions.kCEM) != 0 && ContainsCEMData)
            {
                xw.WriteStartElement("CEM");
                xw.WriteElementString("nsCertificate", CEMTempNSCertificate ?? string.Empty);
                xw.WriteElementString("gwCertificate", CEMTempGWCertificate ?? string.Empty);
                WriteCertificates(xw, "siteCertificates", CEMAgentSiteCertificate);
                xw.WriteStartElement("gateways");
                foreach (InternetGatewayDetails gateway in CEMGateways)
                {
                    xw.WriteStartElement("gateway");
                    xw.WriteAttributeString("name", gateway.Name);
                    if (gateway.Port > 0)
                        xw.WriteAttributeString("port", gateway.Port.ToString());
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteEndElement();
            }

            xw.WriteEndElement();
            xw.WriteEndElement();
        }

        static void WriteCertificates(XmlTextWriter xw, string element, IEnumerable<string> certificates)
        {
            xw.WriteStartElement(element);
            foreach (string certificate in certificates)
                xw.WriteElementString("certificate", certificate);
            xw.WriteEndElement();
        }

        #region Item Members

        protected override void OnToXml(XmlTextWriter writer)
        {
            base.OnToXml(writer);

            writer.WriteElementString("enabled", Enabled.ToString());
            writer.WriteStartElement("http");
            writer.WriteAttributeString("enabled", HTTPConnection.ToString());
            writer.WriteString(HTTP_FQDNs);
            writer.WriteEndElement();
            writer.WriteStartElement("https");
            writer.WriteAttributeString("enabled", HTTPSConnection.ToString());
            writer.WriteString(HTTPS_FQDNs);
            writer.WriteEndElement();
            writer.WriteElementString("resource", ResourceFraction);
            WriteCertificates(writer, "certificates", _sslCertificate);
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            Enabled = !string.Equals(XmlUtils.GetXmlNodeText(itemNode, "enabled", bool.TrueString), bool.FalseString, StringComparison.OrdinalIgnoreCase);
            HTTPConnection = string.Equals(XmlUtils.GetXmlNodeText(itemNode, "http/@enabled", bool.FalseString), bool.TrueString, StringComparison.OrdinalIgnoreCase);
            HTTP_FQDNs = XmlUtils.GetXmlNodeText(itemNode, "http", string.Empty);
            HTTPSConnection = string.Equals(XmlUtils.GetXmlNodeText(itemNode, "https/@enabled", bool.FalseString), bool.TrueString, StringComparison.OrdinalIgnoreCase);
            HTTPS_FQDNs = XmlUtils.GetXmlNodeText(itemNode, "https", string.Empty);
            ResourceFraction = XmlUtils.GetXmlNodeText(itemNode, "resource", string.Empty);

            _sslCertificate = new List<string>();
            foreach (XmlNode certificate in itemNode.SelectNodes("certificates/certificate"))
                _sslCertificate.Add(certificate.InnerText);
        }

        #endregion
    }
}
