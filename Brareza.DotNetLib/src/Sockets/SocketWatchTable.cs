/*
 * Keeps a lock-guarded map from each socket to its watch entry, matching sockets by reference
 * identity because the class serves as its own key comparer. Every access locks the dictionary
 * itself, which SyncRoot exposes so callers can hold that same lock across several calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Brareza.DotNetLib.Sockets
{
	class SocketWatchTable : IEqualityComparer<Socket>
	{
		private readonly Dictionary<Socket, SocketWatchEntry> _table;
		
		public SocketWatchTable() : this(5) {}

		public SocketWatchTable(int capacity)
		{
			// Passing this makes the dictionary use the identity Equals and GetHashCode below.
			_table = new Dictionary<Socket, SocketWatchEntry>(capacity, this);
		}
		
		// used to synchronize access to this table
		public object SyncRoot => _table;

		public int Count => _table.Count;
		
		public void Add(SocketWatchEntry entry)
		{
			lock(_table)
			{
				// Dictionary.Add throws if the socket is already present.
				_table.Add(entry.Socket, entry);
			}
		}
		
		public SocketWatchEntry this [Socket key] 
		{
			get
			{
				lock(_table)
				{
					return key != null && _table.TryGetValue(key, out var value) ? value : null;
				}
			}
			set
			{
				lock(_table)
				{
					// Assigning null removes the key rather than storing null.
					if (value == null)
						_table.Remove(key);
					else
						_table[key] = value;
				}
			}
		}
		
		internal SocketWatchEntry this [SocketWatchEntry key] 
		{
			get
			{
				if (key == null) 
					return null;

				return this[key.Socket];
			}
		}
		
		internal bool Remove(SocketWatchEntry entry)
		{
			return entry != null && Remove(entry.Socket);
		}
		
		internal bool Remove(Socket socket)
		{
			lock(_table)
			{
				return socket != null && _table.Remove(socket);
			}
		}
		
		public void Clear()
		{
			lock(_table)
			{
				_table.Clear();
			}
		}
		
		public bool CopyTo(ICollection<SocketWatchEntry> collection)
		{
			lock(_table)
			{
				foreach (var row in _table.Values)
					collection.Add(row);
			}
			// Counts the whole collection, so items already in it also yield true.
			return collection.Count > 0;
		}

		bool IEqualityComparer<Socket>.Equals(Socket x, Socket y)
		{
			return ReferenceEquals(x, y);
		}

		int IEqualityComparer<Socket>.GetHashCode(Socket x)
		{
			return x.GetHashCode();
		}

		public IEnumerable<SocketWatchEntry> Values()
		{
			if (Count > 0)
			{
				var lockTaken = false;
				var syncRoot  = (object) null;

				try
				{
					// The lock stays held while the caller enumerates and is released only when
					// enumeration ends or the enumerator is disposed.
					Monitor.Enter(syncRoot = SyncRoot, ref lockTaken);

					foreach (var entry in _table.Values)
						yield return entry;
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(syncRoot);
				}
			}
		}
	}
}
