using System;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// A page whose command buttons report through a status panel that its controls can add messages to.
	/// </summary>
	public interface ICommandButtonStatusPage
	{
		StatusPanelControl GetCommandButtonStatusControl();
	}
}
