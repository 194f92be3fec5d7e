using System.Collections;
using System.IO;
using System.IO.Compression;

namespace Brareza.Common.Compression.Zip
{
    /// <summary>
    /// A zip archive read from a file; its entries are enumerated and opened one by one.
    /// </summary>
    public class ZipFile : IEnumerable
    {
        private readonly ZipArchive _archive;

        public ZipFile(string name)
        {
            _archive = new ZipArchive(File.OpenRead(name), ZipArchiveMode.Read);
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList entries = new ArrayList();
            foreach (ZipArchiveEntry entry in _archive.Entries)
                entries.Add(new ZipEntry(entry));
            return entries.GetEnumerator();
        }

        public Stream GetInputStream(ZipEntry entry)
        {
            return entry.Entry.Open();
        }

        public void Close()
        {
            _archive.Dispose();
        }
    }
}
