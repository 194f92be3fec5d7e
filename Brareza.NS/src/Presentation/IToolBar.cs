using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Xml.Serialization;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// Summary description for IToolBar.
	/// </summary>
	[Guid("E27C8D85-C269-4f69-B34D-58E1A7C5377E")]
	public interface IToolBar
	{
		/// <summary>
		/// Adds one button to the toolbar.
		/// </summary>
		void Add(IToolBarButton item);
	}
}
