using System;

namespace Brareza.NS.Configuration
{
	/// <summary>
	/// The server's SMTP settings, read from and written to the core settings (SMTPServer,
	/// SMTPPort, SMTPFromAddress, ...).
	/// </summary>
	public class SMTPSettings
	{
		public string SMTPServer
		{
			get { return Core.Settings.GetString("SMTPServer", string.Empty); }
			set { Core.Settings["SMTPServer"] = value; }
		}

		public int SMTPPort
		{
			get { return Core.Settings.GetInt("SMTPPort", 25); }
			set { Core.Settings["SMTPPort"] = value; }
		}

		public string SMTPFromAddress
		{
			get { return Core.Settings.GetString("SMTPFromAddress", string.Empty); }
			set { Core.Settings["SMTPFromAddress"] = value; }
		}

		public string SMTPFromName
		{
			get { return Core.Settings.GetString("SMTPFromName", string.Empty); }
			set { Core.Settings["SMTPFromName"] = value; }
		}

		public string SMTPUsername
		{
			get { return Core.Settings.GetString("SMTPUsername", string.Empty); }
			set { Core.Settings["SMTPUsername"] = value; }
		}

		/// <summary>
		/// The SMTP password as stored in the SMTPPassword setting.
		/// </summary>
		public string Password
		{
			get { return Core.Settings.GetString("SMTPPassword", string.Empty); }
			set { Core.Settings["SMTPPassword"] = value; }
		}

		public bool SMTPEnableSsl
		{
			get { return Core.Settings.GetBool("SMTPEnableSsl", false); }
			set { Core.Settings["SMTPEnableSsl"] = value; }
		}

		/// <summary>
		/// Seconds a send may take.
		/// </summary>
		public int SMTPTimeout
		{
			get { return Core.Settings.GetInt("SMTPTimeout", 100); }
			set { Core.Settings["SMTPTimeout"] = value; }
		}
	}
}
