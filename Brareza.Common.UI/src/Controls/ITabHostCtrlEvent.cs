using System;
using System.Web.UI;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// A Tab Host UI Object can implement this interface to receive events.
	/// </summary>
	public interface ITabHostCtrlEvent
	{
		/// <summary>
		/// Gets called whenever a tab changes.
		/// </summary>
		void OnTabChanged(Control selectedControl);
	}
}
