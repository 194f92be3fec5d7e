using System.Web.UI;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// A type that represents a Tab Host.
	/// </summary>
	public interface ITabHostCtrl
	{
		/// <summary>
		/// The configuration that represents this tab host.
		/// </summary>
		string Configuration
		{
			// Read-only; hosts only expose their configuration.
			get;
		}
	}
}
