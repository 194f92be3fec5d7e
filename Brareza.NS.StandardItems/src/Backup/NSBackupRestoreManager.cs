using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Alvovio.Installation.PlatformInterface;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Installation;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Backup.Common;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// Backs up the server's data into a repository folder and restores it, for the installer (through the
	/// reflection proxy). Each backup is a group: a folder named after the group guid that holds one file a
	/// piece of content and the group's description, all protected by the backup's password. Backups and
	/// restores run on a thread of their own; their progress is polled by the guid the start returns.
	/// </summary>
	internal static class NSBackupRestoreManager
	{
		private const string LogCategory = "NSBackupRestoreManager";
		private const string GroupFile = "group.bak";
		private const string RepositorySetting = "NSDataBackupRepositoryPath";

		private static readonly BackupProvider[] s_providers = { new CoreSettingsBackupProvider(), new KmsBackupProvider(), new DatabaseBackupProvider() };
		private static readonly Dictionary<Guid, Run> s_runs = new Dictionary<Guid, Run>();

		private sealed class Run
		{
			public readonly ItemTaskState State = new ItemTaskState();
			public volatile bool Cancel;
		}

		/// <summary>
		/// The repository backups go to: the core setting, else the Backup folder of the server's install folder.
		/// </summary>
		private static string GetCurrentRepositoryPath()
		{
			return Core.Settings.GetString(RepositorySetting, Path.Combine(InstallationHelper.InstallPath, "Backup"));
		}

		/// <summary>
		/// The backup groups of the repository that the password opens, newest first (SerializationHelper's XML).
		/// </summary>
		private static string GetAvailableNSDataToRestore(string repositoryPath, SecureString password)
		{
			return SerializationHelper.SerializeProvidersContent(ReadGroups(repositoryPath, ToString(password)));
		}

		/// <summary>
		/// The providers and the content each backs up.
		/// </summary>
		private static string GetAvailableBackupProvidersData()
		{
			using (var stringWriter = new StringWriter())
			{
				using (var writer = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented })
				{
					writer.WriteStartElement("providers");
					foreach (BackupProvider provider in s_providers)
						provider.Describe(provider.Content.Select(c => c.Key)).ToXml(writer);
					writer.WriteEndElement();
					writer.Flush();
					return stringWriter.ToString();
				}
			}
		}

		/// <summary>
		/// Starts backing up the content (all of a provider's content when none of it is named) of the providers
		/// into the group <paramref name="groupGuid"/> (a new one when empty) of the repository; returns the
		/// guid to poll.
		/// </summary>
		private static Guid BackupData(string repository, SecureString password, Guid groupGuid, List<Guid> providers, List<Guid> content)
		{
			string secret = ToString(password);
			// A backup into an existing group keeps the pieces that group already holds in its description.
			var group = (groupGuid == Guid.Empty ? null : ReadGroup(Path.Combine(repository, groupGuid.ToString()), secret).FirstOrDefault(g => g.GroupGuid == groupGuid))
				?? new ProvidersGroupDescription { GroupGuid = groupGuid == Guid.Empty ? Guid.NewGuid() : groupGuid };
			group.CreationTime = DateTime.Now;
			string folder = Path.Combine(repository, group.GroupGuid.ToString());
			var pieces = new List<KeyValuePair<BackupProvider, Guid>>();
			foreach (BackupProvider provider in Selected(providers))
				pieces.AddRange(Selected(provider, content).Select(c => new KeyValuePair<BackupProvider, Guid>(provider, c)));

			return Start("Backup", run =>
			{
				Directory.CreateDirectory(folder);
				try
				{
					Execute(run, pieces, piece =>
					{
						piece.Key.Backup(piece.Value, folder, secret);
						ProviderDataDescription description = group.ProviderDataDescriptions.FirstOrDefault(d => d.ProviderGuid == piece.Key.Guid);
						if (description == null)
							group.ProviderDataDescriptions.Add(description = piece.Key.Describe(new Guid[0]));
						description.Content.RemoveAll(c => c.Key == piece.Value);
						description.Content.AddRange(piece.Key.Content.Where(c => c.Key == piece.Value));
					});
				}
				finally
				{
					// What was backed up stays restorable when a later piece fails or the backup is cancelled.
					if (group.ProviderDataDescriptions.Count > 0)
					{
						string xml = SerializationHelper.SerializeProvidersContent(new List<ProvidersGroupDescription> { group });
						File.WriteAllBytes(Path.Combine(folder, GroupFile), KmsHelper.Encrypt(Encoding.UTF8.GetBytes(xml), secret));
					}
				}
			});
		}

		/// <summary>
		/// Starts restoring the content (all of a provider's content when none of it is named) of the providers,
		/// each piece from the newest group of the repository that holds it; returns the guid to poll.
		/// </summary>
		private static Guid RestoreData(string repository, SecureString password, List<Guid> providers, List<Guid> content)
		{
			string secret = ToString(password);
			List<ProvidersGroupDescription> groups = ReadGroups(repository, secret);
			var pieces = new List<KeyValuePair<BackupProvider, Guid>>();
			var folders = new Dictionary<KeyValuePair<BackupProvider, Guid>, string>();
			foreach (BackupProvider provider in Selected(providers))
			{
				foreach (Guid piece in Selected(provider, content))
				{
					ProvidersGroupDescription group = groups.FirstOrDefault(g => g.ProviderDataDescriptions.Any(d => d.ProviderGuid == provider.Guid && d.Content.Any(c => c.Key == piece)));
					if (group == null)
						continue;
					var key = new KeyValuePair<BackupProvider, Guid>(provider, piece);
					pieces.Add(key);
					folders[key] = Path.Combine(repository, group.GroupGuid.ToString());
				}
			}
			if (pieces.Count == 0)
				throw new InvalidOperationException("The repository " + repository + " holds no backup of the data selected that the password opens.");

			return Start("Restore", run => Execute(run, pieces, piece => piece.Key.Restore(piece.Value, folders[piece], secret)));
		}

		/// <summary>
		/// The progress of a backup or restore (SerializationHelper's XML), with an error element when it failed.
		/// </summary>
		private static string PollProgress(Guid taskGuid)
		{
			ItemTaskState state = Find(taskGuid).State;
			return SerializationHelper.SerializeTaskProgress(state, writer =>
			{
				if (state.Exception != null)
					writer.WriteElementString("error", state.Exception.Message);
			});
		}

		/// <summary>
		/// Asks a backup or restore to stop; it ends as Stopped before its next piece.
		/// </summary>
		private static void CancelTask(Guid taskGuid)
		{
			Find(taskGuid).Cancel = true;
		}

		private static Run Find(Guid taskGuid)
		{
			Run run;
			lock (s_runs)
			{
				if (!s_runs.TryGetValue(taskGuid, out run))
					throw new ArgumentException("No backup or restore " + taskGuid + " was started here.", "taskGuid");
			}
			return run;
		}

		private static IEnumerable<BackupProvider> Selected(List<Guid> providers)
		{
			foreach (Guid guid in providers)
			{
				BackupProvider provider = s_providers.FirstOrDefault(p => p.Guid == guid);
				if (provider == null)
					throw new ArgumentException("There is no backup provider " + guid + ".", "providers");
				yield return provider;
			}
		}

		private static IEnumerable<Guid> Selected(BackupProvider provider, List<Guid> content)
		{
			IEnumerable<Guid> all = provider.Content.Select(c => c.Key);
			return all.Any(content.Contains) ? all.Where(content.Contains) : all;
		}

		private static List<ProvidersGroupDescription> ReadGroups(string repository, string password)
		{
			var groups = new List<ProvidersGroupDescription>();
			foreach (string folder in Directory.Exists(repository) ? Directory.GetDirectories(repository) : new string[0])
				groups.AddRange(ReadGroup(folder, password));
			return groups.OrderByDescending(g => g.CreationTime).ToList();
		}

		// The description in a group's folder; none where the folder holds none or it does not open with the password.
		private static IEnumerable<ProvidersGroupDescription> ReadGroup(string folder, string password)
		{
			string file = Path.Combine(folder, GroupFile);
			if (!File.Exists(file))
				return new ProvidersGroupDescription[0];
			var doc = new XmlDocument();
			try
			{
				doc.LoadXml(Encoding.UTF8.GetString(KmsHelper.Decrypt(File.ReadAllBytes(file), password)));
			}
			catch (Exception ex) when (ex is CryptographicException || ex is XmlException)
			{
				EventLog.ReportVerbose("The backup in " + folder + " does not open with the password given.", LogCategory);
				return new ProvidersGroupDescription[0];
			}
			return SerializationHelper.FromXMLProvidersContent(doc);
		}

		/// <summary>
		/// Runs the work on a thread of its own in the caller's security context; returns the guid of its state.
		/// </summary>
		private static Guid Start(string name, Action<Run> work)
		{
			var run = new Run();
			run.State.m_progress = new Progress(name);
			lock (s_runs)
				s_runs.Add(run.State.ItemTaskStateGuid, run);
			byte[] context = SecurityContextManager.GetRawContextData();
			new Thread(() =>
			{
				SecurityContextManager.SetRawContextData(context);
				ItemTaskState state = run.State;
				state.m_startTime = DateTime.UtcNow;
				state.m_status = ItemTaskStatus.Running;
				try
				{
					work(run);
					state.m_status = run.Cancel ? ItemTaskStatus.Stopped : ItemTaskStatus.Completed;
				}
				catch (Exception ex)
				{
					state.m_exception = ex;
					state.m_status = ItemTaskStatus.Error;
					EventLog.ReportException(name + " of the server's data failed.", ex);
				}
				finally
				{
					state.m_endTime = DateTime.UtcNow;
				}
			}) { IsBackground = true, Name = LogCategory + "." + name }.Start();
			return run.State.ItemTaskStateGuid;
		}

		private static void Execute(Run run, List<KeyValuePair<BackupProvider, Guid>> pieces, Action<KeyValuePair<BackupProvider, Guid>> action)
		{
			Progress progress = run.State.Progress;
			for (int i = 0; i < pieces.Count && !run.Cancel; i++)
			{
				progress.PercentCompleted = i * 100 / pieces.Count;
				progress.StatusMessage = pieces[i].Key.Name;
				action(pieces[i]);
			}
			if (!run.Cancel)
				progress.PercentCompleted = 100;
		}

		private static string ToString(SecureString password)
		{
			return new NetworkCredential(string.Empty, password).Password;
		}
	}
}
