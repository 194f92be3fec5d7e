using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls ;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Resources;

namespace Brareza.NS.UI.Controls.Utilities.Converters
{
	/// <summary>
	/// An interface that needs to be implemented by all converter classes that 
	///	are used to persist user-defined types with the Persister class.
	/// </summary>
	public interface IConverter
	{
		/// <summary>
		/// all converter classes should implement a method with this signature:
		/// public object Convert(string strValue, Type typeDest)
		/// <param name="strValue">the value to be converted</param>
		/// <param name="typeDest">type to convert the value to</param>
		/// </summary>
		object Convert (string strValue, Type typeDest) ;
	}
}
