using System;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls.EditControls.AssociationControls
{
	/// <summary>
	/// Association edit control that handles only some association types.
	/// </summary>
	public interface ISpecialisedAssociationEditControl
	{
		bool CanHandle(ResourceAssociationType raType);
	}
}
