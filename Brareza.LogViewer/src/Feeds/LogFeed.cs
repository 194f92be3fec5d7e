using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using Brareza.LogViewer.Interfaces;

namespace Brareza.LogViewer.Feeds
{
	/// <summary>
	/// A viewer's connection to a remote LogFeedSource. Received log bytes are handed to NewData;
	/// a failed connection or read raises Error.
	/// </summary>
	public class LogFeed : IDisposable
	{
		public readonly string RemoteHost;
		public readonly int RemotePort;
		private readonly string _password;
		public PriorityFilter Filter = PriorityFilter.All;

		private TcpClient _client;
		private BinaryReader _reader;
		private byte[] _nonce;
		private Thread _thread;
		private volatile bool _processing;

		public event NewDataEventHandler NewData;
		public event EventHandler Error;

		public bool Encrypted { get; private set; }
		public bool PasswordProtected { get; private set; }
		public Exception LastError { get; private set; }

		public LogFeed(string remoteHost, int remotePort, string password)
		{
			RemoteHost = remoteHost;
			RemotePort = remotePort;
			_password = password ?? string.Empty;
		}

		public string RemoteHostId
		{
			get { return RemoteHost + ":" + RemotePort; }
		}

		public bool IsConnected
		{
			get { var c = _client; return c != null && c.Connected; }
		}

		public bool IsProcessing
		{
			get { return _processing; }
		}

		/// <summary>
		/// Connects and proves the password; throws SecurityException when the source refuses it.
		/// </summary>
		public void Connect()
		{
			Close();
			var client = new TcpClient();
			try
			{
				client.Connect(RemoteHost, RemotePort);
				var stream = client.GetStream();
				var reader = new BinaryReader(stream);
				var writer = new BinaryWriter(stream);
				if (reader.ReadString() != FeedProtocol.Magic)
					throw new InvalidDataException("Not a log feed source: " + RemoteHostId);
				byte flags = reader.ReadByte();
				_nonce = reader.ReadBytes(16);
				writer.Write(FeedProtocol.Proof(_nonce, _password));
				writer.Flush();
				if (reader.ReadByte() != FeedProtocol.Accepted)
					throw new SecurityException("The log feed source refused the password: " + RemoteHostId);
				Encrypted = (flags & FeedProtocol.FlagEncrypted) != 0;
				PasswordProtected = (flags & FeedProtocol.FlagPassword) != 0;
				_reader = reader;
				_client = client;
			}
			catch
			{
				client.Close();
				throw;
			}
		}

		/// <summary>Starts receiving on a background thread, connecting first when needed.</summary>
		public void Run()
		{
			if (!IsConnected)
				Connect();
			if (_processing)
				return;
			_processing = true;
			_thread = new Thread(Receive) { Name = "LogFeed " + RemoteHostId, IsBackground = true };
			_thread.Start(_reader);
		}

		private void Receive(object state)
		{
			var reader = (BinaryReader) state;
			try
			{
				while (_processing)
				{
					long seed;
					byte[] data = FeedProtocol.ReadBlock(reader, out seed, _nonce, _password, Encrypted);
					NewData?.Invoke(this, data, RemoteHost, seed);
				}
			}
			catch (Exception ex)
			{
				if (_processing)
				{
					LastError = ex;
					Error?.Invoke(this, EventArgs.Empty);
				}
			}
			finally
			{
				_processing = false;
			}
		}

		public void Close()
		{
			_processing = false;
			var client = Interlocked.Exchange(ref _client, null);
			if (client != null)
				client.Close();
			_reader = null;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
