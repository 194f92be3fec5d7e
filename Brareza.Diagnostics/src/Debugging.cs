/*
 * Reports whether debugging is turned on by reading the integer value "Debugging" under a
 * LocalMachine registry key, and only the value 1 counts as enabled. The answer is cached for five
 * seconds. A fresh cache is read without locking. Once it expires, threads take the lock and check
 * again, so only the first of them queries the registry.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32;

namespace Brareza.Diagnostics
{
    public static class Debugging
	{
        private static readonly object cacheLock = new object();
        /// <summary>
        /// Starts at zero (year 1), so the first call always finds the cache stale and reads the
        /// registry.
        /// </summary>
        private static long lastCheck = 0;
		private static readonly TimeSpan cacheTime = TimeSpan.FromSeconds(5);
        private static volatile bool enabled;
		
		/// <summary>
		/// Gets whether debugging is enabled.  This is primarily for special controlled systems.
		/// </summary>
		public static bool Enabled
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				long ticks = Interlocked.Read(ref lastCheck);

				if (now - new DateTime(ticks) < cacheTime)
				{
					return enabled;
				}
				else
				{
					lock (cacheLock)
					{
						ticks = Interlocked.Read(ref lastCheck);

						if (now - new DateTime(ticks) < cacheTime)
						{
							return enabled;
						}

						bool value = false;

						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\Diagnostics"))
						{
							if (key != null)
							{
								object obj = key.GetValue("Debugging");

								if (obj != null && obj is int)
								{
									value = ((int)obj) == 1;
								}
							}
						}

						enabled = value;
                        // The timestamp is published after enabled is written, so a reader that
                        // sees a fresh timestamp also sees the new flag.
                        Interlocked.Exchange(ref lastCheck, now.Ticks);
						return enabled;	
					}
				}
			}
		}
    }
}
