/*
 * Provides Guid lists for software-management resources and helpers that turn those Guids into
 * loaded items or name rows. SoftwareManagementCollection repeats each Add, Remove, Clear and
 * AddRange on the Resources list of an IResourceAssociations when built from one, and
 * SoftwareManagementReadOnlyCollection wraps such a list without copying it. The generic
 * SoftwareManagementCollection<T> reports changes to a callback instead. The extension methods are
 * lazy iterators, so security checks, name lookups and item loads happen only as the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.Resource;



namespace Brareza.SoftwareManagement
{
    public class SoftwareManagementReadOnlyCollection : System.Collections.ObjectModel.ReadOnlyCollection<Guid>
    {
        /// <summary>
        /// Wraps the list rather than copying it, so later changes to the source list show through.
        /// </summary>
        internal SoftwareManagementReadOnlyCollection(IList<Guid> list) : base(list) { }

        public SoftwareManagementReadOnlyCollection(SoftwareManagementCollection list) : this((IList<Guid>) list) { }

        /// <remarks>
        /// WARNING:  Too heavy, use EnumItems() instead!
        /// </remarks>
        [Obsolete("Too heavy, use EnumItems(). QR @ 2021/06/11")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public System.Collections.ObjectModel.ReadOnlyCollection<T> GetItems<T>(Brareza.NS.ItemManagement.ItemLoadFlags accessFlags)
        {
            // Items that fail to load, come back null or are not of type T are skipped silently,
            // because the cast sits inside the try and every exception is caught.
            List<T> list = new List<T>();
            foreach (Guid itemGuid in this)
            {
                try
                {
                    T item =
                        (T)(object)Brareza.NS.ItemManagement.Item.GetItem(itemGuid, accessFlags);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                catch
                {
                }
            }
            return list.AsReadOnly();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IList<Brareza.NS.ItemManagement.DelayLoad.DelayLoadIItem<T>> GetDelayedItems<T>(Brareza.NS.ItemManagement.ItemLoadFlags accessFlags) where T : Brareza.NS.ItemManagement.IItem
        {
            return Brareza.NS.ItemManagement.DelayLoad.DelayLoadIItem<T>.GetItems(this, true, accessFlags);
        }
    }

    public class SoftwareManagementCollection : List<Guid>
    {
        /// <summary>
        /// Null unless built from an IResourceAssociations; when set, every hiding mutator repeats
        /// its change on m_resAssoc.Resources.
        /// </summary>
        private readonly IResourceAssociations m_resAssoc;

        public SoftwareManagementCollection() { }

        public SoftwareManagementCollection(GuidCollection gc) : this((ICollection<Guid>)gc) { }

        /// <summary>
        /// A null source gives an empty list rather than an exception from List&lt;Guid&gt;.
        /// </summary>
        internal SoftwareManagementCollection(ICollection<Guid> ico) : base(ico ?? EmptyCollection<Guid>.Instance)
        {
        }

        /// <summary>
        /// Copies the current Resources into this list, then keeps the reference so later edits
        /// reach both.
        /// </summary>
        internal SoftwareManagementCollection(IResourceAssociations resAssoc) : this(resAssoc == null ? null : resAssoc.Resources)
        {
            m_resAssoc = resAssoc;
        }

        /// <summary>
        /// These methods hide, not override, List&lt;Guid&gt;; a call through a List&lt;Guid&gt; or
        /// IList&lt;Guid&gt; reference changes only this list and the two drift apart, and Insert,
        /// RemoveAt and other inherited mutators never mirror.
        /// </summary>
        public new void Add(Guid item)
        {
            base.Add(item);

            if (m_resAssoc != null)
                m_resAssoc.Resources.Add(item);
        }

        public new bool Remove(Guid item)
        {
            // The remove is mirrored even when this list did not contain the item.
            bool result = base.Remove(item);
            if (m_resAssoc != null)
                m_resAssoc.Resources.Remove(item);
            return result;
        }

        public new void Clear()
        {
            base.Clear();
            if (m_resAssoc != null)
                m_resAssoc.Resources.Clear();
        }

        public new void AddRange(IEnumerable<Guid> collection)
        {
            // The collection is enumerated twice, once per list, so it must yield the same items
            // each time.
            base.AddRange(collection);
            if (m_resAssoc != null)
                m_resAssoc.Resources.AddRange(collection);
        }

        /// <summary>
        /// Returns a view over this list, not a snapshot.
        /// </summary>
        public SoftwareManagementReadOnlyCollection AsReadOnly()
        {
            return new SoftwareManagementReadOnlyCollection(this);
        }

        /// <remarks>
        /// WARNING:  Too heavy, use EnumItems() instead!
        /// </remarks>
        [Obsolete("Too heavy, use EnumItems(). QR @ 2021/06/11")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public System.Collections.ObjectModel.ReadOnlyCollection<T> GetItems<T>(Brareza.NS.ItemManagement.ItemLoadFlags accessFlags)
        {
            // Same skip-on-failure loading as the read-only collection's GetItems.
            List<T> list = new List<T>();
            foreach (Guid itemGuid in this)
            {
                try
                {
                    T item =
                        (T)(object)Brareza.NS.ItemManagement.Item.GetItem(itemGuid, accessFlags);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                catch
                {
                }
            }
            return list.AsReadOnly();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IList<Brareza.NS.ItemManagement.DelayLoad.DelayLoadIItem<T>> GetDelayedItems<T>(Brareza.NS.ItemManagement.ItemLoadFlags accessFlags) where T : Brareza.NS.ItemManagement.IItem
        {
            return Brareza.NS.ItemManagement.DelayLoad.DelayLoadIItem<T>.GetItems(this, true, accessFlags);
        }

        public GuidCollection ToGuidCollection()
        {
            return new GuidCollection(this);
        }
    }

    public class SoftwareManagementCollection<T>: List<T>
    {
        /// <summary>
        /// Null only when a caller passes null; each notifying method checks before invoking.
        /// </summary>
        private readonly ItemCallback itemCallback;
        // Private constructor to prevent no-callback instance.
        private SoftwareManagementCollection() { }
        public SoftwareManagementCollection(ItemCallback callback)
        {
            itemCallback = callback;
        }
        public delegate void ItemCallback(T Item, Operations Operation);
        /// <summary>
        /// Notifies after the base list has changed, so the callback sees the new contents.
        /// </summary>
        public new void Add(T Item)
        {
            base.Add(Item);
            if (itemCallback != null)
                itemCallback(Item, Operations.Add);
        }
        /// <summary>
        /// Adds without invoking the callback; AddRange, Insert and the other inherited methods
        /// also skip it.
        /// </summary>
        public void InternalAdd(T Item)
        {
            base.Add(Item);
        }
        public new bool Remove(T Item)
        {
            bool retVal = base.Remove(Item);
            // Fires even when nothing was removed; the return value is the only sign of that.
            if (itemCallback != null)
                itemCallback(Item, Operations.Remove);
            return retVal;
        }
        public new void Clear()
        {
            base.Clear();
            if (itemCallback != null)
                itemCallback(default(T), Operations.Clear);
        }
        public enum Operations
        {
            Add = 0,
            Remove = 1,
            Clear = 2
        }
    }

    public static class SoftwareManagementCollectionExtensions {
        public static IEnumerable<Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow> EnumNameGuid( this ICollection<Guid> guids, bool demandSecurity = true ) {
            // When demandSecurity is true, guids is replaced by what DemandForItems returns for
            // Read access; a null result yields nothing.
            if ( demandSecurity ) {
                guids = Brareza.NS.Security.SecurityCache.DemandForItems( guids, Brareza.NS.Security.SecurityConstantSets.Read, true );
            }

            if ( guids != null ) {
                // An empty set stops before the name lookup is made.
                if ( guids.Count <= 0 )
                    yield break;

                // Names for all Guids are fetched in one map up front, then read per Guid as rows
                // are yielded.
                var names = Brareza.NS.Utilities.StringManager2.GetNamesMap( guids, missingOrUnnamedEventName: false );

                foreach ( var item in guids ) {
                    yield return new Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow() {
                        Guid = item,
                        Name = names[item],
                    };
                }
            }
        }

        /// <summary>
        /// Guids are loaded one at a time as the caller enumerates; unloadable ones are skipped
        /// unless throwIfNotLoadable is true.
        /// </summary>
        public static IEnumerable<T> EnumItems<T>( this ICollection<Guid> guids, Brareza.NS.ItemManagement.ItemLoadFlags loadFlags, bool throwIfNotLoadable = false ) where T : class, Brareza.NS.ItemManagement.IItem {
            if ( guids != null ) {
                if ( guids.Count <= 0 )
                    yield break;

                foreach ( var item in guids ) {
                    T loaded;

                    if ( Brareza.NS.ItemManagement.Item.TryGetItem( item, loadFlags, out loaded ) ) {
                        yield return loaded;
                    } else if ( throwIfNotLoadable ) {
                        // The exception surfaces mid-enumeration, after earlier items have already
                        // been returned.
                        throw new Brareza.NS.Exceptions.BrireRenItemNotFoundException( $"Item not found: " + item.ToString() );
                    }
                }
            }
        }
    }

}
