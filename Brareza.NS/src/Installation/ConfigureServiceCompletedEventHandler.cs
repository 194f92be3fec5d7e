using System.ComponentModel;

namespace Brareza.NS.Installation
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
	public delegate void ConfigureServiceCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
