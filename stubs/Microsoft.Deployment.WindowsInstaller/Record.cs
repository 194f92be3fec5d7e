// Stand-in for Microsoft.Deployment.WindowsInstaller.Record: fields numbered from 1, as in MSI records.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class Record : IDisposable
	{
		private readonly object[] fields;

		public Record( params object[] fields )
		{
			this.fields = fields ?? new object[0];
		}

		public string GetString( int field )
		{
			if ( field < 0 || field > fields.Length )
				throw new ArgumentOutOfRangeException( "field" );
			object value = field == 0 ? null : fields[field - 1];
			return value == null ? string.Empty : value.ToString();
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
