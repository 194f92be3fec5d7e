using System;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// Edit control with a name to show for it.
	/// </summary>
	public interface INamedEditControl
	{
		string DisplayName { get; }
	}
}
