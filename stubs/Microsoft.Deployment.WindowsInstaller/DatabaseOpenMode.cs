// Stand-in for Microsoft.Deployment.WindowsInstaller.DatabaseOpenMode: how an MSI database is opened.
namespace Microsoft.Deployment.WindowsInstaller
{
	public enum DatabaseOpenMode
	{
		ReadOnly = 0,
		Transact = 1,
		Direct = 2,
		Create = 3,
		CreateDirect = 4
	}
}
