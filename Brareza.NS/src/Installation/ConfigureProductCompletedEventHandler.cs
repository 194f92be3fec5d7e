using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Brareza.NS.Installation
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
	public delegate void ConfigureProductCompletedEventHandler(object sender, ConfigureProductCompletedEventArgs e);
}
