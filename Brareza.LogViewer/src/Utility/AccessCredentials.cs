using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Settings;

namespace Brareza.LogViewer.Utility
{
	/// <summary>
	/// The account used for the database and settings: the current user, a Windows account to
	/// impersonate (Windows only), or a SQL login.
	/// </summary>
	public class AccessCredentials
	{
		private const string Key = "/dialogs/OptionsForm/credentials/";

		public EAccessCredentialsType Type = EAccessCredentialsType.CurrentUser;
		public string Domain = string.Empty;
		public string User = string.Empty;
		public string Password = string.Empty;

		public string FullName
		{
			get { return string.IsNullOrEmpty(Domain) ? User : Domain + "\\" + User; }
		}

		/// <summary>Takes "domain\user" or "user".</summary>
		public void Set(EAccessCredentialsType type, string fullName, string password)
		{
			Type = type;
			Password = password ?? string.Empty;
			int i = (fullName ?? string.Empty).IndexOf('\\');
			Domain = i > 0 ? fullName.Substring(0, i) : string.Empty;
			User = i > 0 ? fullName.Substring(i + 1) : fullName ?? string.Empty;
		}

		public void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			if (!mo.IsSettings())
				return;
			EAccessCredentialsType type;
			if (!Enum.TryParse(set.GetValue(Key + "type"), out type))
				type = EAccessCredentialsType.CurrentUser;
			Set(type, set.GetValue(Key + "user"), set.GetSecureValue(Key + "password", string.Empty));
		}

		public void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			if (!mo.IsSettings())
				return;
			set.SetValue(Key + "type", Type.ToString());
			set.SetValue(Key + "user", FullName);
			set.SetSecure(Key + "password", Password);
		}

		/// <summary>
		/// Runs as the configured Windows account until disposed; for other types, or where the
		/// logon fails, nothing changes.
		/// </summary>
		public IDisposable Impersonate()
		{
			if (Type == EAccessCredentialsType.ImpersonateAs && !string.IsNullOrEmpty(User))
			{
				try
				{
					IntPtr token;
					if (LogonUser(User, string.IsNullOrEmpty(Domain) ? "." : Domain, Password, 9 /*NEW_CREDENTIALS*/, 3 /*WINNT50*/, out token))
					{
						try
						{
							return WindowsIdentity.Impersonate(token);
						}
						finally
						{
							CloseHandle(token);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return new NoImpersonation();
		}

		private sealed class NoImpersonation : IDisposable
		{
			public void Dispose()
			{
			}
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string user, string domain, string password, int logonType, int provider, out IntPtr token);

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
