using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brareza.LogViewer.Monitoring
{
	/// <summary>
	/// The folders the monitor watches. While Locked (folders given on the command line), Set
	/// leaves the list as it is.
	/// </summary>
	public class WatchedFoldersManager
	{
		public class WatchedFolderEntry
		{
			public string Folder;
			public bool Active;

			public WatchedFolderEntry(string folder, bool active)
			{
				Folder = folder;
				Active = active;
			}
		}

		private readonly List<WatchedFolderEntry> _folders = new List<WatchedFolderEntry>(8);

		public volatile bool Locked;

		public bool HaveActive
		{
			get { lock (_folders) return _folders.Any(f => f.Active); }
		}

		/// <summary>Copies of the entries, all or only the active ones.</summary>
		public List<WatchedFolderEntry> Get(bool activeOnly)
		{
			lock (_folders)
				return _folders.Where(f => !activeOnly || f.Active).Select(f => new WatchedFolderEntry(f.Folder, f.Active)).ToList();
		}

		public WatchedFolderEntry Get(string folder)
		{
			lock (_folders)
				return _folders.FirstOrDefault(f => string.Equals(f.Folder, folder, StringComparison.CurrentCultureIgnoreCase));
		}

		public IList<string> Get(bool activeOnly, bool existingOnly)
		{
			var li = new List<string>(8);
			Get(li, activeOnly, existingOnly);
			return li;
		}

		public void Get(IList<string> target, bool activeOnly, bool existingOnly)
		{
			lock (_folders)
				foreach (var f in _folders)
					if ((!activeOnly || f.Active) && (!existingOnly || Directory.Exists(f.Folder) || File.Exists(f.Folder)))
						target.Add(f.Folder);
		}

		/// <summary>Replaces the list, or with merge adds the folders not yet in it.</summary>
		public void Set(IList<WatchedFolderEntry> folders, bool merge)
		{
			if (Locked)
				return;
			lock (_folders)
			{
				if (!merge)
					_folders.Clear();
				if (folders == null)
					return;
				foreach (var f in folders)
				{
					if (string.IsNullOrEmpty(f.Folder))
						continue;
					var known = _folders.FirstOrDefault(e => string.Equals(e.Folder, f.Folder, StringComparison.CurrentCultureIgnoreCase));
					if (known != null)
						known.Active = f.Active;
					else
						_folders.Add(new WatchedFolderEntry(f.Folder, f.Active));
				}
			}
		}
	}
}
