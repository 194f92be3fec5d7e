using System;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// Data class edit control that checks its values before they are saved.
	/// </summary>
	public interface IDataClassEditValidateCtrl
	{
		void Validate();
	}
}
