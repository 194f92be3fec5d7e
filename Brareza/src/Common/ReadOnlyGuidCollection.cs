using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brareza.Common
{
    /// <summary>
    /// A read-only copy of a list of GUIDs.
    /// </summary>
    [Serializable]
    public class ReadOnlyGuidCollection : ReadOnlyCollection<Guid>
    {
        public ReadOnlyGuidCollection(IEnumerable<Guid> guids)
            : base(new GuidCollection(guids))
        {
        }
    }
}
