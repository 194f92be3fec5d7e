// Stand-in for SevenZipWrapper.ArchiveEntry: one entry of an archive.
namespace SevenZipWrapper
{
	public class ArchiveEntry
	{
		internal ArchiveEntry( string fileName )
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }
	}
}
