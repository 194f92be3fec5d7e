using System;

namespace Brareza.AssetContractCommon.Controls.EditControls.AssociationControls
{
	/// <summary>
	/// Association edit control that can also edit an association type from the child's side.
	/// </summary>
	public interface ISpecialisedReverseAssociationEditControl
	{
		bool CanHandleReverseAssociation();

		bool IsReverseAssociation { get; set; }
	}
}
