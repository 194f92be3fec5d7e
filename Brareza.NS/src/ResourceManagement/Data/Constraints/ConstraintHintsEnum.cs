namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// These are markers to be used to describe what sort of constraint we are
	/// asking a IConstrainableDataSource to give us.  This should be nested in
	/// any Hints in algorithms which use constraint data, so that the constraint 'view'
	/// set returned can be controlled.
	/// </summary>
	public enum ConstraintHintsEnum
	{
		/// <summary>
		/// Used as the grouping key for IConstrainableDataSource.Constraints.
		/// </summary>
		DataClassConstraint = 0,
		ResourceAssociationConstraint,
		GlobalConstraint
	}
}
