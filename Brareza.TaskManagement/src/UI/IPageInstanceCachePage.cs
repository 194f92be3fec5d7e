/*
 * A page with a per-instance guid and a string-keyed object cache, plus a session-timeout
 * redirect.
 */
using System;
using System.Collections.Generic;

namespace Brareza.TaskManagement.UI
{
    public interface IPageInstanceCachePage
    {
        Guid PageInstanceGuid { get; }

        Dictionary<string, object> PageInstanceCache { get; }

        void RedirectOnSessionTimeout();
    }
}
