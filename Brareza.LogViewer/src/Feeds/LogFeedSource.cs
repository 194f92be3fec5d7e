using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.LogViewer.Feeds
{
	/// <summary>
	/// Serves the log entries newly written in the watched folders to connected LogFeeds. A
	/// password, when set, must be proven by each feed; Encrypted encrypts the blocks with it.
	/// </summary>
	public class LogFeedSource : IDisposable
	{
		private static readonly byte[] EventEnd = Encoding.ASCII.GetBytes("</event>");
		private static LogFeedSource _instance;

		public string Password = string.Empty;
		public bool Encrypted;
		public int Port = FeedProtocol.DefaultPort;
		public IPAddress Address = IPAddress.Any;
		public int ScanPeriod = 500;

		private readonly List<string> _watch = new List<string>(8);
		private readonly Dictionary<string, long> _positions = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Client> _clients = new List<Client>();
		private TcpListener _listener;
		private Thread _acceptThread, _scanThread;
		private volatile bool _running;

		private class Client
		{
			public TcpClient Tcp;
			public BinaryWriter Writer;
			public byte[] Nonce;
		}

		/// <summary>The process's feed source, created on first use.</summary>
		public static LogFeedSource Create()
		{
			return _instance ?? (_instance = new LogFeedSource());
		}

		public static LogFeedSource Instance
		{
			get { return _instance; }
		}

		public bool IsRunning
		{
			get { return _running; }
		}

		public int ClientCount
		{
			get { lock (_clients) return _clients.Count; }
		}

		public IList<string> WatchList
		{
			get { lock (_watch) return _watch.ToArray(); }
		}

		public void ClearWatchList()
		{
			lock (_watch) _watch.Clear();
		}

		public void AddWatch(string folder)
		{
			lock (_watch)
				if (!_watch.Contains(folder))
					_watch.Add(folder);
		}

		public void Start()
		{
			if (_running)
				return;
			_listener = new TcpListener(Address, Port);
			_listener.Start();
			_running = true;
			Scan(false);
			_acceptThread = new Thread(AcceptProc) { Name = "LogFeedSource accept", IsBackground = true };
			_acceptThread.Start();
			_scanThread = new Thread(ScanProc) { Name = "LogFeedSource scan", IsBackground = true };
			_scanThread.Start();
		}

		public void Stop()
		{
			_running = false;
			if (_listener != null)
				_listener.Stop();
			_listener = null;
			lock (_clients)
			{
				foreach (var c in _clients)
					c.Tcp.Close();
				_clients.Clear();
			}
		}

		public void Dispose()
		{
			Stop();
			if (ReferenceEquals(_instance, this))
				_instance = null;
		}

		private void AcceptProc()
		{
			while (_running)
			{
				TcpClient tcp;
				try
				{
					tcp = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					break;
				}
				ThreadPool.QueueUserWorkItem(Handshake, tcp);
			}
		}

		/// <summary>Admits a feed only when it proves the password (any proof without one).</summary>
		private void Handshake(object state)
		{
			var tcp = (TcpClient) state;
			try
			{
				var stream = tcp.GetStream();
				var writer = new BinaryWriter(stream);
				var reader = new BinaryReader(stream);
				var nonce = new byte[16];
				using (var rng = RandomNumberGenerator.Create())
					rng.GetBytes(nonce);
				bool protect = !string.IsNullOrEmpty(Password);
				writer.Write(FeedProtocol.Magic);
				writer.Write((byte) ((Encrypted ? FeedProtocol.FlagEncrypted : 0) | (protect ? FeedProtocol.FlagPassword : 0)));
				writer.Write(nonce);
				writer.Flush();
				tcp.ReceiveTimeout = 10000;
				byte[] proof = reader.ReadBytes(32);
				if (protect && !FeedProtocol.SameBytes(proof, FeedProtocol.Proof(nonce, Password)))
				{
					writer.Write(FeedProtocol.Refused);
					writer.Flush();
					tcp.Close();
					return;
				}
				writer.Write(FeedProtocol.Accepted);
				writer.Flush();
				lock (_clients)
					_clients.Add(new Client { Tcp = tcp, Writer = writer, Nonce = nonce });
			}
			catch (Exception ex)
			{
				tcp.Close();
				DialogBase.ShowExternal(ex);
			}
		}

		private void ScanProc()
		{
			while (_running)
			{
				Thread.Sleep(ScanPeriod);
				try
				{
					Scan(true);
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
			}
		}

		/// <summary>
		/// Finds what the log files gained since the last scan, up to their last complete entry,
		/// and sends it; the first scan only records where the files end.
		/// </summary>
		private void Scan(bool send)
		{
			foreach (string folder in WatchList)
			{
				if (!Directory.Exists(folder))
					continue;
				foreach (string file in Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories))
				{
					long length = new FileInfo(file).Length;
					if (!send)
					{
						_positions[file] = length;
						continue;
					}
					long known;
					// A new file, or one cut back by rotation, is sent from its start.
					if (!_positions.TryGetValue(file, out known) || length < known)
						known = 0;
					if (length > known)
						known += SendNew(file, known, length);
					_positions[file] = known;
				}
			}
		}

		private long SendNew(string file, long from, long to)
		{
			byte[] data = new byte[to - from];
			int n;
			using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				fs.Position = from;
				n = fs.Read(data, 0, data.Length);
			}
			int end = LastEventEnd(data, n);
			if (end <= 0)
				return 0;
			long seed = ((long) file.GetHashCode() << 32) + from;
			Client[] clients;
			lock (_clients) clients = _clients.ToArray();
			foreach (var c in clients)
			{
				try
				{
					FeedProtocol.WriteBlock(c.Writer, seed, data, end, c.Nonce, Password, Encrypted);
				}
				catch (Exception)
				{
					c.Tcp.Close();
					lock (_clients) _clients.Remove(c);
				}
			}
			return end;
		}

		private static int LastEventEnd(byte[] data, int count)
		{
			for (int i = count - EventEnd.Length; i >= 0; i--)
			{
				int j = 0;
				while (j < EventEnd.Length && data[i + j] == EventEnd[j])
					j++;
				if (j == EventEnd.Length)
					return i + EventEnd.Length;
			}
			return 0;
		}
	}
}
