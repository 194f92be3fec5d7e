// Stand-in for the FSLUTILLib COM server: reads the name, guid and type of a layer archive (.vsa) from its
// ".layer" entries (three lines each: name, guid, type; type 1 is the peer layer), as the pages' Layer class does.
using System;
using System.IO;
using System.IO.Compression;

namespace FSLUTILLib
{
	public class FSLUtilityClass
	{
		public void GetFSLGUID(string path, ref string guid)
		{
			guid = ReadLayer(path)[1];
		}

		public void GetFSLType(string path, ref string type)
		{
			type = ReadLayer(path)[2];
		}

		public void GetFSLName(string path, ref string name)
		{
			name = ReadLayer(path)[0];
		}

		private static string[] ReadLayer(string path)
		{
			using (ZipArchive archive = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (!entry.FullName.EndsWith(".layer", StringComparison.OrdinalIgnoreCase))
						continue;
					using (StreamReader reader = new StreamReader(entry.Open()))
					{
						string[] lines = { reader.ReadLine().Trim(), reader.ReadLine().Trim(), reader.ReadLine().Trim() };
						if (lines[2] != "1")
							return lines;
					}
				}
			}
			throw new InvalidDataException("The layer archive " + path + " has no layer entry.");
		}
	}
}
