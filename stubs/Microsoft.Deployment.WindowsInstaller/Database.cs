// Stand-in for Microsoft.Deployment.WindowsInstaller.Database: an MSI database. Opening one needs msi.dll, so it ends in InstallerException.
using System;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class Database : IDisposable
	{
		public Database( string filePath ) : this( filePath, DatabaseOpenMode.ReadOnly )
		{
		}

		public Database( string filePath, DatabaseOpenMode mode )
		{
			if ( !File.Exists( filePath ) )
				throw new InstallerException( "The MSI database " + filePath + " does not exist" );
			throw InstallerException.NoMsi( filePath );
		}

		public SummaryInfo SummaryInfo
		{
			get { throw InstallerException.NoMsi( "SummaryInfo" ); }
		}

		public TableCollection Tables
		{
			get { throw InstallerException.NoMsi( "Tables" ); }
		}

		public View OpenView( string sql )
		{
			throw InstallerException.NoMsi( sql );
		}

		public string ExecutePropertyQuery( string property )
		{
			throw InstallerException.NoMsi( property );
		}

		public void Close()
		{
		}

		public void Dispose()
		{
			Close();
		}
	}
}
