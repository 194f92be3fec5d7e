using System;
using Microsoft.Win32;

namespace Brareza.NS
{
	/// <summary>
	/// Values the server keeps under its registry key.
	/// </summary>
	public static class BrarezaRegistrySettings
	{
		public const string KeyPath = @"SOFTWARE\Brareza\eXpress\Notification Server";
		private const string SequenceIdName = "SequenceID";
		private static readonly object SequenceLock = new object();

		/// <summary>
		/// The next packet sequence number (positive, wrapping back to 1), kept in the registry so it goes on across restarts.
		/// </summary>
		public static int GetNextSequenceID()
		{
			lock (SequenceLock)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
				{
					object stored = key.GetValue(SequenceIdName);
					int next = stored is int ? (int)stored + 1 : 1;
					if (next <= 0)
						next = 1;
					key.SetValue(SequenceIdName, next, RegistryValueKind.DWord);
					return next;
				}
			}
		}
	}
}
