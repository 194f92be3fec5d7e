/*
 * Declares an empty class carrying a COM Guid, with only a parameterless constructor.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using ComponentArt.Web.UI;
using Brareza.NS.UI;
using System.Runtime.InteropServices;

namespace Brareza.NS.UI.Controls
{
    [Guid("d6dee352-9a08-4963-be65-6b73278f6759")]
	class SelectorTreeLocalized
	{
		public SelectorTreeLocalized() 
		{}
	}
}
