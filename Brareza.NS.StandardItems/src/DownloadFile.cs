using System;
using System.IO;
using System.Net;

namespace Brareza.NS.StandardItems
{
	/// <summary>
	/// Fetches one file from an http:, ftp: or file-system source to a local destination,
	/// optionally as a given user ("domain\user" or "user").
	/// </summary>
	public class DownloadFile
	{
		private readonly string m_source;
		private readonly string m_destination;
		private readonly NetworkCredential m_credentials;
		private int m_timeout = -1;
		private IWebProxy m_proxy;

		public DownloadFile(string source, string destination)
		{
			m_source = source;
			m_destination = destination;
		}

		public DownloadFile(string source, string destination, string user, string password)
			: this(source, destination)
		{
			int slash = user.IndexOf('\\');
			m_credentials = slash < 0
				? new NetworkCredential(user, password)
				: new NetworkCredential(user.Substring(slash + 1), password, user.Substring(0, slash));
		}

		/// <summary>
		/// Milliseconds a request may take; zero or less keeps the default.
		/// </summary>
		public int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}

		public IWebProxy WebProxyServer
		{
			get { return m_proxy; }
			set { m_proxy = value; }
		}

		private bool IsUrl
		{
			get
			{
				string source = m_source.ToLowerInvariant();
				return source.StartsWith("http:") || source.StartsWith("https:") || source.StartsWith("ftp:");
			}
		}

		private WebRequest CreateRequest(bool probe)
		{
			WebRequest request = WebRequest.Create(m_source);
			if (m_credentials != null)
				request.Credentials = m_credentials;
			else
				request.UseDefaultCredentials = true;
			if (m_proxy != null)
				request.Proxy = m_proxy;
			if (m_timeout > 0)
				request.Timeout = m_timeout;
			if (probe)
				request.Method = request is FtpWebRequest ? WebRequestMethods.Ftp.GetFileSize : "HEAD";
			return request;
		}

		/// <summary>
		/// True when the source can be reached and holds the file.
		/// </summary>
		public bool Exists()
		{
			if (!IsUrl)
				return File.Exists(m_source);
			try
			{
				using (CreateRequest(true).GetResponse())
					return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		/// <summary>
		/// Copies the source to the destination, replacing it.
		/// </summary>
		public void Get()
		{
			using (Stream target = File.Create(m_destination))
			{
				if (IsUrl)
				{
					using (WebResponse response = CreateRequest(false).GetResponse())
					using (Stream source = response.GetResponseStream())
						source.CopyTo(target);
				}
				else
				{
					using (Stream source = File.OpenRead(m_source))
						source.CopyTo(target);
				}
			}
		}
	}
}
