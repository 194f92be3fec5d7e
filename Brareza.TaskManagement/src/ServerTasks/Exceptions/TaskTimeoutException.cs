using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Brareza.TaskManagement.ServerTasks.Exceptions
{
	/// <summary>
	/// This exception will be thrown by a StatefulServerTask when it times out while executing a task.
	/// </summary>
	[Serializable]
	public class TaskTimeoutException : Exception
	{
		/// <summary>
		/// instance guid of the task that timed out
		/// </summary>
		private Guid m_taskInstanceGuid = Guid.Empty;
    
		#region Constructors
		/// <summary>
		/// Constructor for creating the exception from a serialized object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected TaskTimeoutException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
			// The key must match the one written in GetObjectData. The guid travels as text and is
			// parsed back here.
			m_taskInstanceGuid = new Guid(info.GetString("taskInstanceGuid"));
		}
		#endregion Constructors
    
		#region Overridden Methods
		/// <summary>
		/// Overridden to provide serialization of the task instance guid
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Stored as a string so the deserializing constructor can rebuild it with new Guid.
			info.AddValue("taskInstanceGuid", m_taskInstanceGuid.ToString());
		}
		#endregion Overridden Methods
    
		/// <summary>
		/// Uses the base default message. Only the instance guid is carried.
		/// </summary>
		public TaskTimeoutException(Guid taskInstanceGuid) : base()
		{
			m_taskInstanceGuid = taskInstanceGuid;
		}
	}

}
