using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace Brareza.DotNetLib.Configuration
{
	/// <summary>
	/// A settings file that is written whole to a temporary file and then swapped in, under a lock file
	/// shared by every process that saves it.
	/// </summary>
	internal sealed class TransactionalFile : IDisposable
	{
		private readonly string _path;

		public TransactionalFile(string path)
		{
			_path = path;
		}

		public string LogCategory { get; set; }

		public DateTime LastWriteTimeUtc { get; private set; }

		public string LastSaveError { get; private set; }

		public XmlDocument LoadXml(out string err)
		{
			err = null;
			try
			{
				var xmlDoc = new XmlDocument { XmlResolver = null };
				using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					xmlDoc.Load(stream);
				}
				LastWriteTimeUtc = File.GetLastWriteTimeUtc(_path);
				return xmlDoc;
			}
			catch (Exception ex)
			{
				err = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Tries the lock file the given number of times, 10 ms apart. Returns null when another holder keeps it.
		/// </summary>
		public FileLock AcquireLock(int attempts)
		{
			for (int i = 0; i < attempts; ++i)
			{
				try
				{
					return new FileLock(new FileStream(_path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose));
				}
				catch (IOException ex)
				{
					LastSaveError = ex.Message;
				}
				Thread.Sleep(10);
			}
			return null;
		}

		public bool TrySaveFile(FileLock flock, string content)
		{
			if (flock == null || !flock.IsAcquired)
			{
				return false;
			}

			string tempPath = _path + ".tmp";
			try
			{
				File.WriteAllText(tempPath, content);
				if (File.Exists(_path))
				{
					File.Replace(tempPath, _path, null);
				}
				else
				{
					File.Move(tempPath, _path);
				}
				LastWriteTimeUtc = File.GetLastWriteTimeUtc(_path);
				LastSaveError = null;
				return true;
			}
			catch (Exception ex)
			{
				LastSaveError = ex.Message;
				return false;
			}
		}

		public void Dispose()
		{
		}

		internal sealed class FileLock : IDisposable
		{
			private FileStream _lockFile;

			internal FileLock(FileStream lockFile)
			{
				_lockFile = lockFile;
			}

			public bool IsAcquired
			{
				get { return _lockFile != null; }
			}

			public void Dispose()
			{
				if (_lockFile != null)
				{
					_lockFile.Dispose();
					_lockFile = null;
				}
			}
		}
	}
}
