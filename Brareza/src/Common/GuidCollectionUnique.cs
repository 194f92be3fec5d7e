using System;
using System.Collections.Generic;

namespace Brareza.Common
{
    /// <summary>
    /// A GuidCollection that holds each GUID once: adding a GUID it already holds does nothing.
    /// </summary>
    [Serializable]
    public class GuidCollectionUnique : GuidCollection
    {
        public GuidCollectionUnique()
        {
        }

        public GuidCollectionUnique(IEnumerable<Guid> guids)
        {
            AddRange(guids);
        }

        protected override void InsertItem(int index, Guid item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, Guid item)
        {
            int existing = IndexOf(item);
            if (existing >= 0 && existing != index)
            {
                // The GUID already stands elsewhere, so the slot is dropped instead.
                RemoveAt(index);
                return;
            }
            base.SetItem(index, item);
        }
    }
}
