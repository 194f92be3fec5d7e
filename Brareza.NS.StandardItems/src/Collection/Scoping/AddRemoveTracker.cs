using System;
using Brareza.NS.Scoping;

using Brareza.Resource;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	/// <summary>
	/// Net change against a baseline. An item is never in both sets at the same time: adding an
	/// item that was removed cancels the removal, and removing an item that was added cancels the
	/// add.
	/// </summary>
	[Serializable]
	class AddRemoveTracker<T>
	{
		Set<T> m_removed = new Set<T>();
		Set<T> m_added = new Set<T>();

		/// <summary>
		/// Every member locks on this object, so the two sets always change together.
		/// </summary>
		object m_syncObject = new object();

		public AddRemoveTracker()
		{
		}

		#region AddRemoveTracker<T> Members

		public virtual void Add(T item)
		{
			lock (m_syncObject)
			{
				if (m_removed.Contains(item))
				{
					//If this item was previously removed then remove the item from the
					//remove list ignoring the fact we tried to add it back to our list
					m_removed.Remove(item);
				}
				else
				{
					//If we are not currently tracking this as an added item then start tracking
					//it now as an added item
					if (!m_added.Contains(item))
					{
						m_added.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// When a baseline is given, adding an item already in it is a no-op. A null baseline works
		/// like the one-argument Add.
		/// </summary>
		public virtual void Add(T item, IReadOnlyCollection<T> baseline)
		{
			lock (m_syncObject)
			{
				if (m_removed.Contains(item))
				{
					//If this item was previously removed then remove the item from the
					//remove list ignoring the fact we tried to add it back to our list
					m_removed.Remove(item);
				}
				else
				{
					//If we are provided the base line to check their before we add the
					//item first check the baseline to see if we should be adding this
					//item in the first place
					if (baseline != null)
					{
						if (baseline.Contains(item))
						{
							return;
						}
					}

					//If we are not currently tracking this as an added item then start tracking
					//it now as an added item
					if (!m_added.Contains(item))
					{
						m_added.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Guid items are checked by key (via their string form) and IResource items by membership.
		/// An item of any other type is tracked whatever the baseline holds.
		/// </summary>
		public void Add(T item, IDelayLoadCollection<IResource> baseline)
		{
			lock (m_syncObject)
			{
				if (m_removed.Contains(item))
				{
					//If this item was previously removed then remove the item from the
					//remove list ignoring the fact we tried to add it back to our list
					m_removed.Remove(item);
				}
				else
				{
					//If we are provided the base line to check their before we add the
					//item first check the baseline to see if we should be adding this
					//item in the first place
					if (baseline != null)
					{
						if (item is Guid)
						{
							if (baseline.ContainsKey(new Guid(item.ToString())))
							{
								return;
							}
						}
						else if (item is IResource)
						{
							if (baseline.Contains(item as IResource))
							{
								return;
							}
						}
					}

					//If we are not currently tracking this as an added item then start tracking
					//it now as an added item
					if (!m_added.Contains(item))
					{
						m_added.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Undoes a pending add, otherwise records the removal. Repeated calls never create
		/// duplicates.
		/// </summary>
		public virtual void Remove(T item)
		{
			lock (m_syncObject)
			{
				//If this item was previously added then remove the item from the
				//added list ignoring the fact we tried to remove it from the list we are tracking
				if (m_added.Contains(item))
				{
					m_added.Remove(item);
				}
				else
				{
					//If we are not currently tracking this as an removed item then start tracking
					//it now as an removed item
					if (!m_removed.Contains(item))
					{
						m_removed.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Removing an item that is not in the baseline is ignored, since there is nothing to
		/// remove.
		/// </summary>
		public virtual void Remove(T item, IReadOnlyCollection<T> baseline)
		{
			lock (m_syncObject)
			{
				//If this item was previously added then remove the item from the
				//added list ignoring the fact we tried to remove it from the list we are tracking
				if (m_added.Contains(item))
				{
					m_added.Remove(item);
				}
				else
				{
					//If we were provided the baseline then check it to see if the item was 
					//even a member before trying to remove it
					if (baseline != null)
					{
						if (!baseline.Contains(item))
						{
							return;
						}
					}

					//If we are not currently tracking this as an removed item then start tracking
					//it now as an removed item
					if (!m_removed.Contains(item))
					{
						m_removed.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Same as the other Remove overloads, with the same Guid and IResource rules as the
		/// delay-load Add.
		/// </summary>
		public void Remove(T item, IDelayLoadCollection<IResource> baseline)
		{
			lock (m_syncObject)
			{
				//If this item was previously added then remove the item from the
				//added list ignoring the fact we tried to remove it from the list we are tracking
				if (m_added.Contains(item))
				{
					m_added.Remove(item);
				}
				else
				{
					//If we were provided the baseline then check it to see if the item was 
					//even a member before trying to remove it
					if (baseline != null)
					{
						if (item is Guid)
						{
							if (!baseline.ContainsKey(new Guid(item.ToString())))
							{
								return;
							}
						}
						else if (item is IResource)
						{
							if (!baseline.Contains(item as IResource))
							{
								return;
							}
						}
					}

					//If we are not currently tracking this as an removed item then start tracking
					//it now as an removed item
					if (!m_removed.Contains(item))
					{
						m_removed.Add(item);
					}
				}
			}
		}

		public virtual void Clear()
		{
			lock (m_syncObject)
			{
				m_added.Clear();
				m_removed.Clear();
			}
		}

		public virtual bool HasBeenAdded(T item)
		{
			lock (m_syncObject)
			{
				return (m_added.Contains(item));
			}
		}

		public virtual bool HasBeenRemoved(T item)
		{
			lock (m_syncObject)
			{
				return (m_removed.Contains(item));
			}
		}

		public virtual int AddedCount
		{
			get
			{
				lock (m_syncObject)
				{
					return m_added.Count;
				}
			}
		}

		public virtual int RemovedCount
		{
			get
			{
				lock (m_syncObject)
				{
					return m_removed.Count;
				}
			}
		}

		/// <summary>
		/// Returns a snapshot copy taken under the lock, so the caller can iterate it while other
		/// threads keep changing the tracker.
		/// </summary>
		public virtual T[] AddedItems
		{
			get
			{
				T[] array = null;

				lock (m_syncObject)
				{
					//Clone the items so when the caller iterates over the collection
					//we wont be having concurrency issues.
					array = new T[m_added.Count];

					m_added.CopyTo(array, 0);
				}

				return array;
			}
		}

		public virtual T[] RemovedItems
		{
			get
			{
				T[] array = null;

				lock (m_syncObject)
				{
					//Clone the items so when the caller iterates over the collection
					//we wont be having concurrency issues.
					array = new T[m_removed.Count];
					
					m_removed.CopyTo(array, 0);
				}

				return array;
			}
		}

		#endregion
	}
}
