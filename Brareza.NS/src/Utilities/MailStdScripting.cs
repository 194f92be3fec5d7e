using System;
using System.Net;
using System.Net.Mail;

using Brareza.NS.Configuration;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Sends HTML mail through the SMTP server of the server's settings.
	/// </summary>
	public class MailStdScripting
	{
		/// <summary>
		/// Sends the HTML body to the recipients and the cc recipients (separated by ',' or ';');
		/// priority is a MailPriority value (0 normal, 1 low, 2 high).
		/// </summary>
		public void SendSMTP(string from, string to, string subject, string body, int priority, string cc = null)
		{
			SMTPSettings settings = new SMTPSettings();
			using (MailMessage message = new MailMessage())
			{
				message.From = string.IsNullOrEmpty(settings.SMTPFromName) ? new MailAddress(from) : new MailAddress(from, settings.SMTPFromName);
				foreach (string address in to.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
					message.To.Add(address.Trim());
				foreach (string address in (cc ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
					message.CC.Add(address.Trim());
				message.Subject = subject;
				message.Body = body;
				message.IsBodyHtml = true;
				message.Priority = (MailPriority)priority;

				using (SmtpClient client = new SmtpClient(settings.SMTPServer, settings.SMTPPort))
				{
					client.EnableSsl = settings.SMTPEnableSsl;
					client.Timeout = settings.SMTPTimeout * 1000;
					if (!string.IsNullOrEmpty(settings.SMTPUsername))
						client.Credentials = new NetworkCredential(settings.SMTPUsername, settings.Password);
					client.Send(message);
				}
			}
		}
	}
}
