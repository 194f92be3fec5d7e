using System;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

using Brareza.NS.UI.Controls.Utilities;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	/// Writes one object to every registered store. Each store receives only the members whose
	/// PersistAttribute supports that store's type.
	/// </summary>
	public class Persister 
	{
		#region	Protected members
		protected Hashtable m_BackingStores = new Hashtable();

		#endregion

		#region	Constructors
		public Persister(params IBackingStore[] BackingStores)
		{
			if (BackingStores.Length == 0)
			{
				// An empty store list is rejected here. Passing a null array fails earlier, on
				// Length.
				throw new IndexOutOfRangeException(
					"Atleast one backing store must be provided to create persister");
			}
			for(int i = BackingStores.Length - 1; i >= 0; i--)
			{
				IBackingStore bs = (IBackingStore) BackingStores[i];
				// Stores are keyed by runtime type, so two stores of the same type make
				// Hashtable.Add throw ArgumentException. Hashtable enumeration does not follow
				// insertion order, so the reverse loop does not fix the order in which stores are
				// visited.
				m_BackingStores.Add(bs.GetType(), bs);
			}
		}
		#endregion

		#region	Public methods
		public void SaveObject(string Name, object ObjectToSave)
		{
			foreach (Type BackingStour in m_BackingStores.Keys)
			{
				NameObjectCollection		coll = SaveObject(ObjectToSave, BackingStour);
				IBackingStore	store = m_BackingStores[BackingStour] as IBackingStore;
				store[Name] = coll;
			}
		}
		
		/// <summary>
		/// Loads from every store that holds Name. A member supported by several stores ends with
		/// the value from whichever store is visited last. Returns true if at least one store had
		/// the entry.
		/// </summary>
		public bool LoadObject(string Name, object ObjectToLoad)
		{
			bool bLoaded = false;
			foreach (Type BackingStore in m_BackingStores.Keys)
			{
				IBackingStore	store = m_BackingStores[BackingStore] as IBackingStore;
				NameObjectCollection		coll = store[Name];
				if (coll != null)
				{
					LoadObject(ObjectToLoad, coll, BackingStore);
					bLoaded = true;
				}				
			}
			return bLoaded;
		}
		
		/// <summary>
		/// Removal is delegated to each store. Whether a missing name is tolerated depends on the
		/// store.
		/// </summary>
		public void EraseObject(string Name)
		{
			foreach (IBackingStore store in m_BackingStores.Values)
			{
				store.Remove(Name);
			}
		}

		public bool Contains(string Name)
		{
			foreach (IBackingStore store in m_BackingStores.Values)
			{
				NameObjectCollection nocoll = store[Name];
				if (nocoll != null)
					return true;
			}
			return false;
		}

		#endregion

		#region	Protected Methods

		protected static NameObjectCollection SaveObject(object ObjectToSave, Type BackingStore)
		{
			NameObjectCollection rv = new NameObjectCollection();
			Type objectType = ObjectToSave.GetType();
			
			//Populate the collection with name<->value pairs of all the properties
			foreach(PropertyInfo prop in objectType.GetProperties())
			{
				//We need to find out which properties user wants to persist, 
				//which backing stores can be used to persist that property.
				Object[] attrs = prop.GetCustomAttributes(typeof(PersistAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					// Only the first PersistAttribute is consulted. GetProperties also returns
					// public static properties, so those are saved too.
					PersistAttribute	persistAttr = (PersistAttribute)attrs[0];
					//Check if the property is meant to be persisted in this kind of backing store.
					if(persistAttr.IsBackingStoreSupported(BackingStore))
					{
						// The "Property:" and "Field:" prefixes keep a property and a field with
						// the same name apart, for example "Property:Text" and "Field:Text".
						rv.Add("Property:" + prop.Name, prop.GetValue(ObjectToSave, null));
					}
				}
			}
			//Populate the collection with name<->value pairs of all the fields
			foreach(FieldInfo fld in objectType.GetFields())
			{
				//We need to find out which fields user wants to persist, 
				//which backing stores can be used to persist that filed.
				Object[] attrs = fld.GetCustomAttributes(typeof(PersistAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					PersistAttribute	persistAttr = (PersistAttribute)attrs[0];
					//Check if the property is meant to be persisted in this kind of backing store.
					if(persistAttr.IsBackingStoreSupported(BackingStore))
					{
						rv.Add("Field:" + fld.Name, fld.GetValue(ObjectToSave));
					}
				}
			}
			return rv;
		}

		protected static void LoadObject(object ObjectToLoad, NameObjectCollection PropertySet, Type BackingStore)
		{
			Type objectType = ObjectToLoad.GetType();
			
			//Go through all the properties and find the value for each property from the collection
			foreach(PropertyInfo prop in objectType.GetProperties())
			{
				//We need to set only those properties that were persisted, so first check if it is so.
				// if not then skip.
				Object[] attrs = prop.GetCustomAttributes(typeof(PersistAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					PersistAttribute	persistAttr = (PersistAttribute)attrs[0];
					//Check if the property is meant to be persisted in this kind of backing store.
					if(persistAttr.IsBackingStoreSupported(BackingStore))
					{
						// Persisted properties must be writable, or SetValue throws.
						prop.SetValue(ObjectToLoad, PropertySet["Property:" + prop.Name], null);
					}
				}
			}
			//Go through all the field and find the value for each property from the collection
			foreach(FieldInfo fld in objectType.GetFields())
			{
				//We need to set only those properties that were persisted, so first check if it is so.
				// if not then skip.
				Object[] attrs = fld.GetCustomAttributes(typeof(PersistAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					PersistAttribute	persistAttr = (PersistAttribute)attrs[0];
					//Check if the property is meant to be persisted in this kind of backing store.
					if(persistAttr.IsBackingStoreSupported(BackingStore))
					{
						fld.SetValue(ObjectToLoad, PropertySet["Field:" + fld.Name]);
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Keeps the whole collection in one session entry. The key is the store GUID in braced "B"
	/// format, upper-cased.
	/// </summary>
	public class SessionStore: IBackingStore
	{
		#region	Protected Members
		protected NameObjectCollection	m_BackingStore = null;
		protected Guid					m_StoreGuid = Guid.Empty;
		protected HttpSessionState		m_Session = null;
		#endregion
		
		#region	Constructors
		public SessionStore(HttpSessionState Session, Guid StoreGuid)
		{
			m_StoreGuid = StoreGuid;
			m_Session = Session;
			m_BackingStore = Session[StoreGuid.ToString("B").ToUpper()] as NameObjectCollection;
			if (m_BackingStore == null)
			{
				m_BackingStore = new NameObjectCollection();
				// Registers the new, empty collection in the session straight away, so the key
				// exists even before anything is saved.
				Flush();
			}
		}
		
		~SessionStore()
		{
			Flush();
		}
		#endregion

		#region	IBackingStore Members

		public NameObjectCollection this[int Index]
		{
			get
			{
				// Returns null when the entry is not a NameObjectCollection.
				return m_BackingStore[Index] as NameObjectCollection;
			}
			set
			{
				m_BackingStore[Index] = value;
			}
		}

		public NameObjectCollection this[string Key]
		{
			get
			{
				return m_BackingStore[Key] as NameObjectCollection;
			}
			set
			{
				m_BackingStore[Key] = value;
			}
		}

		public int Count
		{
			get
			{
				return m_BackingStore.Count;
			}
		}

		public void Remove(string Key)
		{
			m_BackingStore.Remove(Key);
		}

		public void RemoveAll()
		{
			m_BackingStore.Clear();
		}

		public void RemoveAt(int Index)
		{
			m_BackingStore.RemoveAt(Index);
		}

		public void Flush()
		{
			m_Session[m_StoreGuid.ToString("B").ToUpper()] = m_BackingStore;
		}
		#endregion
	}
}
