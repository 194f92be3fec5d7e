using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Installation.PlatformInterface;
using Brareza.NS.Configuration;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// The server's core settings file (CoreSettings.config); a restore writes it back and the server reads it again.
	/// </summary>
	internal class CoreSettingsBackupProvider : BackupProvider
	{
		private static readonly Guid CoreSettingsGuid = new Guid("b9355949-f3c1-428b-817a-74550741d991");

		public CoreSettingsBackupProvider()
			: base(new Guid("6dcdfd52-fbd5-4348-a938-99d86cfc3001"), "Core settings")
		{
		}

		public override IList<KeyValuePair<Guid, string>> Content
		{
			get { return new[] { new KeyValuePair<Guid, string>(CoreSettingsGuid, Path.GetFileName(Core.SettingsCollection.FileLocation)) }; }
		}

		public override void Backup(Guid content, string folder, string password)
		{
			File.WriteAllBytes(FileOf(content, folder), KmsHelper.Encrypt(File.ReadAllBytes(Core.SettingsCollection.FileLocation), password));
		}

		public override void Restore(Guid content, string folder, string password)
		{
			byte[] settings = KmsHelper.Decrypt(File.ReadAllBytes(FileOf(content, folder)), password);
			Directory.CreateDirectory(Path.GetDirectoryName(Core.SettingsCollection.FileLocation));
			File.WriteAllBytes(Core.SettingsCollection.FileLocation, settings);
			Core.Settings.Reload();
		}
	}
}
