using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data.SqlClient;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// Wrapper around the GridItemCollection class.
    /// </summary>
    public class GridControlItemCollection : CollectionBase
    {
        /// <summary>
        /// Null until assigned; Count, Add, the indexers and Clear all dereference it and throw
        /// NullReferenceException until then.
        /// </summary>
        private ComponentArt.Web.UI.GridItemCollection _Items;
        /// <summary>
        /// Gets or sets the CA Grid's item collection.
        /// </summary>
        internal ComponentArt.Web.UI.GridItemCollection Items
        {
            get
            {
                if (_Items != null)
                {
                    return _Items;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                _Items = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GridControlItemCollection()
        {
        }

        #region Collection Implementation
        /// <summary>
        /// Allows the use of an accessor to get the items of the collection.
        /// </summary>
        public GridControlItem this[int index]
        {
            get
            {
                // The cast fails for grid items that are not GridControlItem instances.
                return (GridControlItem)Items[index];
            }
            set
            {
                Items[index] = value;
            }
        }

        /// <summary>
        /// Allows the use of an accessor to get the items of the collection.
        /// </summary>
        public GridControlItem this[object obj]
        {
            get
            {
                // An int argument is taken as an index without any range check, so an out-of-range
                // int throws on Items access.
                int index = IndexOf(obj);
                if (index >= 0)
                {
                    return (GridControlItem)Items[index];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                int index = IndexOf(obj);
                if (index >= 0)
                {
                    // Replaces the item at the found position; a missing item is appended instead.
                    Items[index] = value;
                }
                else
                {
                    // not found - just add it as a new item.
                    Add(value);
                }
            }
        }

        /// <summary>
        /// Calculates the index of an item.
        /// </summary>
        /// <param name="obj">Either an int for the index of a known GridControlItem, or the GridControlItem corresponding the desired index.</param>
        public int IndexOf(object obj)
        {
            if (obj is int)
            {
                // Returned as given, even when negative or past Count.
                return (int)obj;  // we know it's already an index
            }
            else if (obj == null)
            {
                return -1;  // we cannot find null values
            }
            else if (obj is GridControlItem)
            {
                // Reference equality only; an equal but distinct item is not found.
                for (int i = 0; i < Count; i++)
                {
                    if (Items[i] == obj)
                        return i;
                }

                return -1; // not found
            }
            else
                throw new ArgumentException("Only a GridControlItem or an int are permitted for the indexer.");
        }

        /// <summary>
        /// The number of items in the collection
        /// </summary>
        public int Count
        {
            get
            {
                // Hides CollectionBase.Count, which would report the always-empty inner list.
                return Items.Count;
            }
        }

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="gridControlItem">The GridControlItem to add.</param>
        /// <returns>The index of the new item.</returns>
        public int Add(GridControlItem gridControlItem)
        {
            return Items.Add(gridControlItem);
        }

        /// <summary>
        /// Insert an item at a specific location
        /// </summary>
        /// <param name="index">The index to insert the item at.</param>
        /// <param name="gridControlItem">The item to insert.</param>
        public void Insert(int index, GridControlItem gridControlItem)
        {
            Items.Insert(index, gridControlItem);
        }

        /// <summary>
        /// Removes an item from the list
        /// </summary>
        /// <param name="gridControlItem">The item to remove.</param>
        public void Remove(GridControlItem gridControlItem)
        {
            // Checked first so removing an absent item is a silent no-op.
            if (Items.Contains(gridControlItem))
            {
                Items.Remove(gridControlItem);
            }
        }

        /// <summary>
        /// Removes an item at a specific index
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            Items.RemoveAt(index);
        }

        /// <summary>
        /// Tells you if an item is in the collection.
        /// </summary>
        /// <param name="gridControlItem">The item to look for.</param>
        /// <returns>True if the item is in the collection, otherwise, false.</returns>
        public bool Contains(GridControlItem gridControlItem)
        {
            return Items.Contains(gridControlItem);
        }

        /// <summary>
        /// Clears all items from the collection.
        /// </summary>
        protected override void OnClear()
        {
            // Runs only when Clear is called through CollectionBase; clears the wrapped grid items
            // before base handling.
            Items.Clear();
            base.OnClear();
        }

        /// <summary>
        /// Enumerates the items of the wrapped grid item collection.
        /// </summary>
        public new IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }
        #endregion
    }
}
