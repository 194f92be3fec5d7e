using System;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// CachedObject holds an object and a delegate which is called to recreate the object if the object gets cleaned up.
	/// </summary>
	[Serializable]
	public class CachedObject<TKey, TValue>
		where TValue : class
	{
		/// <summary>
		/// Construct a cached object
		/// </summary>
		/// <param name="obj">The object being cached</param>
		/// <param name="RecoveryDelegate">A delegate to recreate the object if it get's cleaned up</param>
		/// <param name="bPermanent">If true then this object cannot be cleaned up and is always in memory</param>
		public CachedObject(TValue obj, CachedObjectRecoveryDelegate<TKey, TValue> RecoveryDelegate, bool bPermanent)
		{
			m_linkedObject = obj;
			m_recoveryDelegate = RecoveryDelegate;
			m_permanent = bPermanent;
			m_cleanedUp = false;
			m_lastAccessTime = DateTime.Now;
			// The weak reference lets a cleaned-up object be recovered if nothing has collected it
			// yet.
			m_weakRef = new WeakReference(m_linkedObject);
		}

		/// <summary>
		///  GetObjectReference is called when an external object takes an object from the cache
		///  This ensures that the object is not cleaned up while it is being used.
		/// </summary>
		public virtual TValue GetObjectReference(TKey key)
		{
			m_lastAccessTime = DateTime.Now;

			// First check to see if the object is already in memory
			TValue retObj = m_linkedObject;
	
			// A null strong reference means CleanupObject has run, or the recovery delegate
			// returned null for a permanent entry.
			if (retObj == null)
			{
				TValue liveObj = m_weakRef.Target as TValue;

				if (liveObj != null)
				{
					// We are back in business, the object was cleanedup but
					// it's still in memory
					m_linkedObject = liveObj;
					m_cleanedUp = false;
					retObj = liveObj;
					// Clearing the weak target now that the strong reference holds the object
					// again.
					m_weakRef.Target = null;
				}
				else
				{
					m_weakRef = null;
					m_cleanedUp = false;
					// Neither reference holds the object, so it is rebuilt from the key.
					try
					{
						retObj =  m_recoveryDelegate(key);

						// A permanent entry keeps no strong reference to a rebuilt object, so it is
						// held only weakly and may be rebuilt again.
						if (!m_permanent) 
							m_linkedObject = retObj;
					}
					finally
					{
						m_weakRef = new WeakReference(retObj);
					}
				}
			}

			return retObj;
		}

		public bool Permanent
		{
			get { return m_permanent; }
		}

		public bool Valid
		{
			// Valid is false only while the recovery delegate is running, because the weak
			// reference is null then.
			get { return ( m_weakRef != null );	}
		}

		public bool Alive
		{
			get
			{
				return ( 
					m_weakRef != null &&
					(
					m_linkedObject != null 
					|| m_weakRef.Target != null 
					) );
			}
		}

		public virtual void CleanupObject()
		{
			// Permanent entries are never cleaned, and a second call has no effect until the
			// object is fetched again.
			if( !m_cleanedUp && !m_permanent )
			{
				m_linkedObject = null;
				m_cleanedUp = true;
			}
		}

		/// <summary>
		///  LastAccessTime returns the time this object was last used
		/// </summary>
		public DateTime LastAccessTime
		{
			get { return m_lastAccessTime; }
		}

		public CachedObjectRecoveryDelegate<TKey, TValue> m_recoveryDelegate;
	
		protected TValue m_linkedObject;
		protected bool m_permanent;
		protected bool m_cleanedUp;
		protected DateTime m_lastAccessTime;
		protected WeakReference m_weakRef;
	}
}
