/*
 * Lets a page hand its ErrorCtrl instance to a caller.
 */
using System;
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI
{
	[Obsolete("This interface will be made internal to the platform.")]
	public interface IErrorPage
	{
		ErrorCtrl GetErrorControl();
	}
}
