using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	/// <summary>
	/// Thrown when the stored output data of a task instance can not be read.
	/// </summary>
	[Serializable]
	public class InvalidTaskInstanceOutputDataException : Exception
	{
		public InvalidTaskInstanceOutputDataException( TaskInstanceGuid taskInstanceGuid, Exception inner )
			: base( "Invalid output data of task instance " + taskInstanceGuid, inner ) { }
	}
}
