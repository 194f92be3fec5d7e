/*
 * Memoizes lookups for the current thread: Load goes through that thread's context when one exists
 * and otherwise just calls the loader. GetContext(true) creates the context on first use, and Get
 * then keeps results in a two-level map keyed by service type, then entry id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.SiteServer
{
  /// <summary>
  /// Provides caching of service descriptors during render cycle of SS Statistics page.
  /// </summary>
  internal sealed class SsStatisticsContext : IDisposable
  {
    /// <summary>
    /// Each thread has its own slot, so contexts never share caches across threads.
    /// </summary>
    [ThreadStatic]
    static SsStatisticsContext _instance;

    readonly NullableDictionary<Guid, NullableDictionary<Guid, object>> _cache =
      new NullableDictionary<Guid, NullableDictionary<Guid, object>>(3);

    private SsStatisticsContext()
    {
    }

    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    void IDisposable.Dispose()
    {
    }

    public static SsStatisticsContext GetContext(bool createWhenMissing = false)
    {
      var result = _instance;
      if (result == null && createWhenMissing)
      {
        result = new SsStatisticsContext();
        _instance = result;
      }
      return result;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    public T Get<T>(Guid serviceType, Guid entryId, Func<Guid, T> loader) where T : class
    {
      var cache = _cache[serviceType];
      if (cache == null)
      {
        cache = new NullableDictionary<Guid, object>(3);
        _cache[serviceType] = cache;
      }
      // A null result is never stored, so a loader returning null runs again on every call; an
      // entry of another type also fails the cast and is reloaded and overwritten.
      var result = cache[entryId] as T;
      if (result == null && loader != null)
      {
        result = loader(entryId);
        if (result != null)
        {
          cache[entryId] = result;
        }
      }
      return result;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    public static T Load<T>(Guid serviceType, Guid entryId, Func<Guid, T> loader) where T : class
    {
      var context = _instance;
      if (context == null)
      {
        // With no context for this thread nothing is cached, and a null loader yields null.
        return loader == null ? null : loader(entryId);
      }
      return context.Get(serviceType, entryId, loader);
    }
  }
}
