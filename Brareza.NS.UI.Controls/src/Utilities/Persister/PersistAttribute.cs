using System;
using System.Collections;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	///		This attribute is used for property of pages that inherits from the 
	///		Page class. By setting this class it determines how the share proptery
	///		should be persisted.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=true, Inherited=true)]
	public class PersistAttribute : Attribute
	{
		private ArrayList m_StoreTypes = new ArrayList();

		
		public PersistAttribute(params Type[] BackingStoreTypes)
		{
			// Copy the types argument to the members storage; a plain [Persist] keeps the value on the server
			m_StoreTypes.AddRange(BackingStoreTypes.Length > 0 ? BackingStoreTypes : new Type[] { typeof(SessionStore) });
		}

		public PersistAttribute(Scope Where)
		{
			// Choose defaults for the user friendly enumeration
			switch (Where)
			{
				case Scope.Server:
					m_StoreTypes.Add(typeof(SessionStore));
					break;

				case Scope.ServerAndClient:
					m_StoreTypes.Add(typeof(XmlStore));
					break;
			}
		}

		public bool IsBackingStoreSupported(Type BackingStoreType)
		{
			return m_StoreTypes.Contains(BackingStoreType);
		}
	}
}
