using System;
using System.Collections.Generic;
using Alvovio.Installation.PlatformInterface;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// The keys of the server's key management service, moved by KmsHelper.
	/// </summary>
	internal class KmsBackupProvider : BackupProvider
	{
		private static readonly Guid KeysGuid = new Guid("464c201c-b30c-40d5-a821-feb68c8655fe");

		public KmsBackupProvider()
			: base(new Guid("eca2d955-f979-4d80-aafa-eedeea76c612"), "Key management service")
		{
		}

		public override IList<KeyValuePair<Guid, string>> Content
		{
			get { return new[] { new KeyValuePair<Guid, string>(KeysGuid, "KMS keys") }; }
		}

		public override void Backup(Guid content, string folder, string password)
		{
			KmsHelper.ExportKeys(FileOf(content, folder), password);
		}

		public override void Restore(Guid content, string folder, string password)
		{
			KmsHelper.ImportKeys(FileOf(content, folder), password);
		}
	}
}
