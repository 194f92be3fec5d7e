namespace Brareza.NS.Installation
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	public delegate void ConfigureDatabaseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
