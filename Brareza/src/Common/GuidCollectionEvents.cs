using System;
using System.Collections.Generic;

namespace Brareza.Common
{
    public delegate void GuidCollectionHandler(GuidCollection sender);

    public delegate void GuidCollectionItemHandler(GuidCollection sender, int index, Guid value);

    public delegate void GuidCollectionItemSetHandler(GuidCollection sender, int index, Guid previousValue, Guid newValue);

    /// <summary>
    /// A GuidCollection that raises an event after each change.
    /// </summary>
    [Serializable]
    public class GuidCollectionEvents : GuidCollection
    {
        public event GuidCollectionHandler ClearCompleteEvent;
        public event GuidCollectionItemHandler InsertCompleteEvent;
        public event GuidCollectionItemSetHandler SetCompleteEvent;
        public event GuidCollectionItemHandler RemoveEvent;

        public GuidCollectionEvents()
        {
        }

        public GuidCollectionEvents(IEnumerable<Guid> guids)
            : base(guids)
        {
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            GuidCollectionHandler handler = ClearCompleteEvent;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected override void InsertItem(int index, Guid item)
        {
            base.InsertItem(index, item);
            GuidCollectionItemHandler handler = InsertCompleteEvent;
            if (handler != null)
            {
                handler(this, index, item);
            }
        }

        protected override void SetItem(int index, Guid item)
        {
            Guid previous = this[index];
            base.SetItem(index, item);
            GuidCollectionItemSetHandler handler = SetCompleteEvent;
            if (handler != null)
            {
                handler(this, index, previous, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            Guid removed = this[index];
            base.RemoveItem(index);
            GuidCollectionItemHandler handler = RemoveEvent;
            if (handler != null)
            {
                handler(this, index, removed);
            }
        }
    }
}
