/*
 * State-service save request that adds nothing to the object-state message and only passes the
 * GUID, type and state bytes to the base constructor.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	[Serializable]
	public class StateServiceSaveObjectRequest
			: StateServiceObjectStateMessage
	{
		public StateServiceSaveObjectRequest(Guid objectGuid, Type objectType, byte[] state) : base(objectGuid, objectType, state)
		{
		}

		public StateServiceSaveObjectRequest()
		{
		}
	}
}
