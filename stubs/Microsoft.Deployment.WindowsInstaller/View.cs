// Stand-in for Microsoft.Deployment.WindowsInstaller.View: a query over an MSI database; running one needs msi.dll.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class View : IEnumerable<Record>, IDisposable
	{
		internal View()
		{
		}

		public void Execute( Record parameters )
		{
			throw InstallerException.NoMsi( "View.Execute" );
		}

		public IEnumerator<Record> GetEnumerator()
		{
			throw InstallerException.NoMsi( "View.Fetch" );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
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
