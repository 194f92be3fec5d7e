using System;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// Edit control whose presentation (layout the user chose) is kept with the resource.
	/// </summary>
	public interface IPersistPresentation
	{
		string GetPresentationState();

		void SetPresentationState(string state);
	}
}
