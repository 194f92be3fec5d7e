using System.ComponentModel;

namespace Brareza.NS.Installation
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	public delegate void PostConfigureCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
