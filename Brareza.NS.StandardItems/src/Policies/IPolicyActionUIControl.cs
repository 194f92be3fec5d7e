namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Summary description for IPolicyActionUIControl.
	/// </summary>
	public interface IPolicyActionUIControl
	{
		/// <summary>
		/// Setting configuration for the UI control, as XML text.
		/// </summary>
		string ConfigurationXml
		{
			get;
			set;
		}
	}
}
