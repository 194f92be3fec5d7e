/*
 * Contract for a view's rendering control. It binds to an IReport through DataSource and DataBind,
 * holds its IView, adds buttons to a toolbar, and searches by plain text or by regex.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// Summary description for IViewControl.
	/// </summary>
	[Guid("C6F40278-37D5-4f24-B497-0698C9EA49A5")]
	public interface IViewControl
	{
		bool Visible { get; set;}
		IReport DataSource { get; set;}
		IView View { get; set;}
		string BaseName { get; set; }
		int index { get; set;}
		void DataBind();
		IToolBarButton ViewButton { get;}
		void OnAddButtonsToToolBar(IToolBar toolBar);
		void FindAndSelect(string searchString,bool useRegex);
	}
}
