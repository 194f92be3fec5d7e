/*
 * Selects which credentials an access uses; None is the zero default.
 */
namespace Brareza.LogViewer.Constructs
{
	public enum EAccessCredentialsType
	{
		None,
		CurrentUser,
		ImpersonateAs,
		SQL
	}
}
