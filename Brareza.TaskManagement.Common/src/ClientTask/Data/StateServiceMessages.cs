/*
 * Defines request messages for a state service. Each names one object by its Guid and Type, and
 * the get and remove requests add nothing beyond that pair. Every class is marked Serializable so
 * formatter-based serialization can carry it.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	[Serializable]
	public abstract class StateServiceMessage
	{
		protected Type m_objectType;

		protected Guid m_objectGuid;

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

		public StateServiceMessage(Guid objectGuid, Type objectType)
		{
			m_objectGuid = objectGuid;
			m_objectType = objectType;
		}

		/// <summary>
		/// Leaves the Guid empty and the Type null, for callers that set the properties afterwards.
		/// </summary>
		public StateServiceMessage()
		{
		}
	}


	[Serializable]
	public class StateServiceGetObjectRequest:StateServiceMessage
	{
		public StateServiceGetObjectRequest(Guid objectGuid, Type objectType):
			base(objectGuid, objectType)
		{
		}
		public StateServiceGetObjectRequest()
		{
		}
	}


	[Serializable()]
	public class StateServiceRemoveObjectRequest:StateServiceMessage
	{
		public StateServiceRemoveObjectRequest(Guid objectGuid, Type objectType):
			base(objectGuid, objectType)
		{
		}
		public StateServiceRemoveObjectRequest()
		{
		}

	}
}
