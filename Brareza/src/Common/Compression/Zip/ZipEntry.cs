using System.IO.Compression;

namespace Brareza.Common.Compression.Zip
{
    /// <summary>
    /// One entry of a ZipFile.
    /// </summary>
    public class ZipEntry
    {
        internal ZipEntry(ZipArchiveEntry entry)
        {
            Entry = entry;
        }

        internal ZipArchiveEntry Entry { get; private set; }

        public string Name
        {
            get { return Entry.FullName; }
        }
    }
}
