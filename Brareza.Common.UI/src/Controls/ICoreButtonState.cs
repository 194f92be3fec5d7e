/*
 * Common button surface: enabled state, server click event and client click script.
 */
using System; 
namespace Brareza.Common.UI.Controls
{
	public interface ICoreButtonState
	{
		bool Enabled
		{
			get;
			set;
		}

		event EventHandler Click;

		string OnClientClick
		{
			get;
			set;
		}
	}
}
