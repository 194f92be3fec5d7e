/*
 * Two explicit values, 0 and 1, selecting how errors are handled.
 */
namespace Brareza.NS.Security.AccountManagement
{
	#region enum ErrorHandlingBehavior

	public enum ErrorHandlingBehavior
	{
		FailOnError = 0,
		IgnoreErrors = 1,
	}

	#endregion
}
