using System;
using System.Threading;
using Brareza.Common.Caching;
using Brareza.Common.Threading;
using Brareza.NS.GroupCommunications;
using Xunit;

namespace Brareza.Tests
{
    public class CommonThreadingTests
    {
        [Fact]
        public void LocalThreadPoolRunsQueuedItemsWithinItsMaximumThreads()
        {
            using (LocalThreadPool pool = new LocalThreadPool("test", 0, 0, 2, 0, 1000))
            {
                int done = 0, running = 0, peak = 0;
                CountdownEvent finished = new CountdownEvent(8);
                for (int i = 0; i < 8; i++)
                {
                    Assert.True(pool.QueueUserWorkItem(state =>
                    {
                        int now = Interlocked.Increment(ref running);
                        InterlockedMax(ref peak, now);
                        Thread.Sleep(20);
                        Interlocked.Decrement(ref running);
                        Interlocked.Add(ref done, (int)state);
                        finished.Signal();
                    }, 1));
                }
                Assert.True(finished.Wait(5000));
                Assert.Equal(8, done);
                Assert.InRange(peak, 1, 2);
                Assert.InRange(pool.CurrentWorkerThreadCount, 0, 2);
            }
        }

        [Fact]
        public void LocalThreadPoolInvokeReturnsTheResultAndRethrowsTheFault()
        {
            using (LocalThreadPool pool = new LocalThreadPool("invoke", 1, 0, 1, 0, 1000))
            {
                Assert.Equal(5, pool.Invoke((Func<int, int, int>)((a, b) => a + b), 2, 3));
                Assert.Throws<InvalidOperationException>(() => pool.Invoke((Action)(() => { throw new InvalidOperationException(); })));
                Assert.True(pool.QueueUserWorkItem(s => { }));
            }
        }

        [Fact]
        public void SingletonCacheLoadsOnceAndReloadsAfterInvalidate()
        {
            int loads = 0;
            DbTransactedSingletonCache<string> cache = new DbTransactedSingletonCache<string>(TimeSpan.FromSeconds(5));
            cache.Load += (sender, args) => args.LoadedData = "load " + (++loads);
            Assert.Equal("load 1", cache.Get());
            Assert.Equal("load 1", cache.Get());
            cache.Invalidate();
            Assert.Equal("load 2", cache.Get());
            Assert.Equal(2, loads);
        }

        [Fact]
        public void CacheEvictsTheLeastRecentlyUsedAndExpiresEntries()
        {
            Cache<int, string> cache = new Cache<int, string>(maxCacheSize: 2);
            string value;
            cache[1] = "a";
            cache[2] = "b";
            Assert.True(cache.TryGetValue(1, out value));
            cache[3] = "c";
            Assert.False(cache.ContainsKey(2));
            Assert.True(cache.ContainsKey(1));
            cache.Invalidate(1);
            Assert.False(cache.TryGetValue(1, out value));

            cache.AbsoluteExpiryInterval = TimeSpan.FromMilliseconds(30);
            Thread.Sleep(60);
            Assert.False(cache.TryGetValue(3, out value));
            Assert.Equal(0, cache.Count);
        }

        [Fact]
        public void SharedCacheInvalidatesEveryEntryMappedUnderASecondaryKey()
        {
            SharedCache<int, Owned> cache = new SharedCache<int, Owned>(10, "test");
            cache.Add(1, new Owned { Owner = "x" });
            cache.Add(2, new Owned { Owner = "x" });
            cache.Add(3, new Owned { Owner = "y" });
            cache.Invalidate("owner", "x");
            Assert.False(cache.ContainsKey(1) || cache.ContainsKey(2));
            Assert.True(cache.ContainsKey(3));
            cache.Add(3, new Owned { Owner = "x" });
            cache.Invalidate("owner", "y");
            Assert.True(cache.ContainsKey(3));
        }

        [Fact]
        public void ThrottledActionRunnerRunsABurstOfRequestsOnce()
        {
            using (LocalThreadPool pool = new LocalThreadPool("throttle", 0, 0, 1, 0, 1000))
            {
                int runs = 0;
                ThrottledActionRunner<int> runner = new ThrottledActionRunner<int>("test", Guid.Empty, pool);
                for (int i = 0; i < 5; i++)
                    runner.Add(7, key => Interlocked.Add(ref runs, key), 1000, 100, 5000);
                for (int waited = 0; runs == 0 && waited < 10000; waited += 50)
                    Thread.Sleep(50);
                Thread.Sleep(300);
                Assert.Equal(7, runs);
            }
        }

        private class Owned : ISecondaryKeyProvider<int, Owned>
        {
            public string Owner;

            public void MapSecondaryKeys(ICache<int, Owned> cache, int key)
            {
                cache.MapSecondaryKey("owner", key, Owner);
            }

            public void UnMapSecondaryKeys(ICache<int, Owned> cache, int key)
            {
                cache.UnMapSecondaryKey("owner", key, Owner);
            }
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }
    }
}
