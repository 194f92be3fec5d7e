/*
 * Serializable state-service message that adds an object's raw state bytes to the object GUID and
 * type kept by the base message. The array reference is stored as passed, and the parameterless
 * constructor leaves it null.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	[Serializable]
	public class StateServiceObjectStateMessage
			: StateServiceMessage
	{
		protected byte[] m_state;

		public byte[] State
		{
			get { return m_state; }
		}

		public StateServiceObjectStateMessage(Guid objectGuid, Type objectType, byte[] state)
				: base(objectGuid, objectType)
		{
			m_state = state;
		}

		public StateServiceObjectStateMessage()
		{
		}
	}
}
