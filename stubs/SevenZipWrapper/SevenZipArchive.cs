// Stand-in for SevenZipWrapper.SevenZipArchive: reads zip archives through System.IO.Compression; the 7z format itself is refused with NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SevenZipWrapper
{
	public class SevenZipArchive : IEnumerable<ArchiveEntry>, IDisposable
	{
		private readonly ZipArchive zip;

		public SevenZipArchive( string archivePath )
		{
			FileStream stream = File.OpenRead( archivePath );
			byte[] sig = new byte[4];
			int n = stream.Read( sig, 0, 4 );
			stream.Position = 0;
			if ( n < 4 || sig[0] != (byte)'P' || sig[1] != (byte)'K' )
			{
				stream.Dispose();
				throw new NotSupportedException( archivePath + ": only zip archives can be read here; 7z decoding is not available" );
			}
			zip = new ZipArchive( stream, ZipArchiveMode.Read );
		}

		public void Extract( ArchiveEntry entry, string directory )
		{
			ZipArchiveEntry ze = zip.GetEntry( entry.FileName );
			if ( ze == null )
				throw new FileNotFoundException( "No entry " + entry.FileName + " in the archive" );
			ze.ExtractToFile( Path.Combine( directory, Path.GetFileName( entry.FileName ) ), true );
		}

		public IEnumerator<ArchiveEntry> GetEnumerator()
		{
			foreach ( ZipArchiveEntry ze in zip.Entries )
				if ( ze.Name.Length > 0 )
					yield return new ArchiveEntry( ze.FullName );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			zip.Dispose();
		}
	}
}
