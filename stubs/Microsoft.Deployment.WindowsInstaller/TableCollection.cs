// Stand-in for Microsoft.Deployment.WindowsInstaller.TableCollection: the tables of an MSI database; reading them needs msi.dll.
namespace Microsoft.Deployment.WindowsInstaller
{
	public class TableCollection
	{
		internal TableCollection()
		{
		}

		public bool Contains( string table )
		{
			throw InstallerException.NoMsi( "Tables" );
		}
	}
}
