/*
 * Wraps one object's state Hashtable together with its Guid and Type, the time it was last
 * touched, and a cached BinaryFormatter copy of the state. Reading or replacing State refreshes
 * LastUsed. SerializedState builds its byte array on first read and reuses it until State is set
 * again. The hash code is fixed at construction from the Guid and Type pair.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.IO;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	[Serializable]
    [Obsolete("There are no usages of this class. And it could be a candidate to remove this class at all.")]
    public class StateServiceObject
	{
		[NonSerialized]
		protected Mutex m_access = new Mutex();

		/// <summary>
		/// Excluded from serialization, so the state travels only in m_serializedState, and only if
		/// that array was built beforehand.
		/// </summary>
		[NonSerialized]
		protected Hashtable m_state;

		protected DateTime m_lastUsed;

		protected Type m_objectType;

		protected Guid m_objectGuid;

		protected int m_hashCode;

		protected byte[] m_serializedState;

		#region Properties

		public Mutex Access
		{
			get
			{
				return m_access;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return m_objectGuid;
			}
			set
			{
				m_objectGuid = value;
			}
		}

		public Type ObjectType
		{
			get
			{
				return m_objectType;
			}
			set
			{
				m_objectType = value;
			}
		}

		public DateTime LastUsed
		{
			get
			{
				return m_lastUsed;
			}
		}

		public Hashtable State
		{
			get
			{
				m_lastUsed = DateTime.Now;
				return m_state;
			}
			set
			{
				m_lastUsed = DateTime.Now;
				m_state = value;
				m_serializedState = null;
			}
		}

		public byte[] SerializedState
		{
			get
			{
				// Changes made in place to the Hashtable returned by State do not clear this
				// cache. Only the State setter does.
				if (m_serializedState == null)
				{
					MemoryStream ms = new MemoryStream();
					BinaryFormatter binForm = new BinaryFormatter();
					binForm.Serialize(ms, m_state);
					m_serializedState = ms.ToArray();
				}
				return m_serializedState;
			}
		}
		#endregion Properties

		public StateServiceObject(Guid objectGuid, Type objectType, Hashtable state)
		{
			m_objectGuid = objectGuid;
			m_objectType = objectType;
			m_state = state;
			m_lastUsed = DateTime.Now;
			// Computed once here. The parameterless constructor leaves it 0, and later changes to
			// ObjectGuid or ObjectType do not update it.
			m_hashCode = GetHashCode(objectGuid, objectType);
		}

		public StateServiceObject()
		{
		}

		public override int GetHashCode()
		{
			return m_hashCode;
		}

		public static int GetHashCode(Guid objectGuid, Type objectType)
		{
			// XOR of the two hash codes, so callers can compute the same value from a Guid and
			// Type without an instance.
			return objectGuid.GetHashCode() ^ objectType.GetHashCode();
		}

	}
}
