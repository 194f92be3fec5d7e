/*
 * Walks a ContextMenuItemCollection by position from before the first entry, reading Count afresh
 * on each MoveNext, so entries added during enumeration are visited and no change check is made.
 */
using System;
using System.Collections;

namespace Brareza.NS.ItemManagement
{
    [Serializable]
    public class ContextMenuItemEnumerator : IEnumerator
    {
        private int index;
        private ContextMenuItemCollection collection;

        public ContextMenuItemEnumerator(ContextMenuItemCollection collection)
        {
            this.collection = collection;
            this.index = -1;
        }

        /// <summary>
        /// Before the first MoveNext or after Reset, index is -1, and reading Current throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public object Current => collection[index];

        public bool MoveNext()
        {
            if (index < collection.Count - 1)
            {
                index++;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            index = -1;
        }
    }
}
