/*
 * Keeps one LogFileStream per name, created on first Get under a lock on the cache; Dispose closes
 * them all, ignoring close errors, then empties the cache.
 */
using System;

namespace Brareza.LogViewer.Constructs
	{
	public class LogExportFileCache : NullableDictionary<string, LogFileStream>, IDisposable
		{
		public LogExportFileCache(int cap) : base(cap)
			{
			}

		public void Dispose()
			{
			if (Count > 0)
				{
				foreach (var pair in this)
					{
					try
						{
						pair.Value.Close();
						}
					catch (Exception)
						{
						}
					}

				Clear();
				}
			}

		public LogFileStream Get(string name)
			{
			lock (this)
				{
				LogFileStream j = this[name];

				if (j == null)
					{
					j = new LogFileStream(name, 0);
					this[name] = j;
					}

				return j;
				}
			}
		}
	}
