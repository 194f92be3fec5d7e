using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Brareza.Common.Threading
{
    // Runs DoHouseKeeping of every registered object that is ready for it, every 30 seconds on a
    // timer thread, and stamps LastHouseKeepingTime (UTC ticks).
    public static class HouseKeepingList
    {
        public const int PeriodMilliseconds = 30000;

        private static readonly List<IHouseKeepingCapable> Items = new List<IHouseKeepingCapable>();
        private static readonly Timer HouseKeepingTimer = new Timer(Run, null, PeriodMilliseconds, PeriodMilliseconds);
        private static int _running;

        public static void Register(IHouseKeepingCapable item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            lock (Items)
            {
                if (!Items.Contains(item))
                    Items.Add(item);
            }
        }

        private static void Run(object state)
        {
            // A pass still running when the timer fires again is not overlapped.
            if (Interlocked.Exchange(ref _running, 1) == 1)
                return;
            try
            {
                IHouseKeepingCapable[] items;
                lock (Items)
                    items = Items.ToArray();
                foreach (IHouseKeepingCapable item in items)
                {
                    try
                    {
                        if (!item.ReadyForHouseKeeping)
                            continue;
                        item.DoHouseKeeping();
                        item.LastHouseKeepingTime = DateTime.UtcNow.Ticks;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("House keeping of " + item.GetType().Name + " failed: " + ex);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
