/*
 * Configuration section with one optional boolean attribute, EnableList, which reads false when
 * the config file omits it.
 */
using System.Configuration;

namespace Brareza.WebControls
{
	/// <summary>
	/// Manage CustomControls section in config file
	/// </summary>
	public class JavascriptControlList : ConfigurationSection 
	{

		public JavascriptControlList()
		{
		}


		[ConfigurationProperty("EnableList", DefaultValue = false, IsRequired=false)]
		public bool EnableList
		{
			get{ return (bool)this["EnableList"]; }
			set{ this["EnableList"] = value; }
		}

	}
}
