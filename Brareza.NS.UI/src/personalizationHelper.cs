/*
 * Serializable record pairing a user identifier and an object identifier with an untyped
 * personalization value, all set once through the constructor and exposed through read-only
 * properties.
 */
using System;
using System.Web;
using System.Web.UI;
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.UI
{
	/// <summary>
	/// Summary description for personalizationHelper.
	/// </summary>
	[Serializable()]
    public class personalizationHelper
	{
		private object Settings;
		private string Sid = string.Empty;
		private string Id = string.Empty;
		/// <summary>
		/// The object ID comes first and the user second, the reverse of the order of the
		/// properties below.
		/// </summary>
		public personalizationHelper(string sObjectID, string sUser, object sPersonalizationXml)
		{
			Sid = sUser;
			Id = sObjectID;
			Settings = sPersonalizationXml;
		}
        public string User
		{
            get{return Sid;}
		}

        public string ObjectID
		{ 
            get{return Id;} 
		}
		/// <summary>
		/// Returned exactly as it was passed in, with no type check.
		/// </summary>
		public object personalizationXml
		{
			get
			{
				return Settings;
			}
		}
    }
}
