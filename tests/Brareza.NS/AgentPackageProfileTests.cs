using System;
using System.IO;
using System.Xml;
using Brareza.NS.AgentManagement;
using Brareza.NS.AgentManagement.ConnectionProfiles;
using Xunit;

namespace Brareza.Tests
{
	public class AgentPackageProfileTests
	{
		private static XmlDocument Write(ConnectionProfile profile, ConnectionProfile.ConnectionOptions options)
		{
			var sw = new StringWriter();
			var xw = new XmlTextWriter(sw);
			profile.OnToXml(ref xw, options);
			xw.Close();
			var doc = new XmlDocument();
			doc.LoadXml(sw.ToString());
			return doc;
		}

		[Fact]
		public void CemPackageProfileCarriesHttpsUrlAndGatewaysOnly()
		{
			var profile = new ConnectionProfile { HTTPConnection = true, HTTP_FQDNs = "ns.local:80;alias" };
			profile.FillProfileFromUri(new Uri("https://ns.example.com:4443/Brareza/NS/"));
			profile.ContainsCEMData = true;
			profile.CEMGateways.Add(new InternetGatewayDetails("gw.example.com", 443));

			XmlDocument cem = Write(profile, ConnectionProfile.ConnectionOptions.kHTTPs | ConnectionProfile.ConnectionOptions.kCEM);
			Assert.Equal("https://ns.example.com:4443/Brareza/NS", cem.SelectSingleNode("nsconnectionProfile/connectionProfile/httpsUrl").InnerText);
			Assert.Null(cem.SelectSingleNode("//httpUrl"));
			Assert.Equal("gw.example.com", cem.SelectSingleNode("nsconnectionProfile/connectionProfile/CEM/gateways/gateway/@name").Value);

			// Without the CEM option the gateway data stays out, and http uses the first host.
			XmlDocument plain = Write(profile, ConnectionProfile.ConnectionOptions.kHTTP);
			Assert.Null(plain.SelectSingleNode("//CEM"));
			Assert.Equal("http://ns.local:80/Brareza/NS", plain.SelectSingleNode("//httpUrl").InnerText);
		}
	}
}
