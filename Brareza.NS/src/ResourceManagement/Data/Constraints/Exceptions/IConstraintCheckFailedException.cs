/*
 * Lets an exception expose its constraint errors as an IConstraintErrorInfo.
 */
namespace Brareza.NS.ResourceManagement.Data.Constraints.Exceptions
{
	public interface IConstraintCheckFailedException
	{
		IConstraintErrorInfo ConstraintErrors
		{
			get;
		}
	}
}
