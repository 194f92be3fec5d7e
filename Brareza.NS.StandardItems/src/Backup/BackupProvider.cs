using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// Backs up and restores one kind of the server's data, piece by piece; each piece of content goes to
	/// a file of its own in the backup group's folder, protected by the backup's password.
	/// </summary>
	internal abstract class BackupProvider
	{
		protected BackupProvider(Guid guid, string name)
		{
			Guid = guid;
			Name = name;
		}

		public Guid Guid { get; }

		public string Name { get; }

		/// <summary>
		/// The pieces of content the provider backs up, with their guids and names.
		/// </summary>
		public abstract IList<KeyValuePair<Guid, string>> Content { get; }

		public abstract void Backup(Guid content, string folder, string password);

		public abstract void Restore(Guid content, string folder, string password);

		/// <summary>
		/// The provider with those of its pieces that <paramref name="content"/> names.
		/// </summary>
		public ProviderDataDescription Describe(IEnumerable<Guid> content)
		{
			var result = new ProviderDataDescription { ProviderGuid = Guid, Name = Name };
			result.Content.AddRange(Content.Where(c => content.Contains(c.Key)));
			return result;
		}

		protected static string FileOf(Guid content, string folder)
		{
			return Path.Combine(folder, content.ToString("N") + ".bak");
		}
	}
}
