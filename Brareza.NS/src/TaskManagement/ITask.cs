using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.TaskManagement
{
	/// <summary>
	/// Summary description for ITask.
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// The ID is a guid held as a string.
		/// </summary>
		string ID		{ get; set; }	// String guids
		void Stop();

		bool	IsRestartable	{ get; }
		bool	IsStoppable		{ get; }
		
		event TaskProgressEventHandler OnProgress;
	}

	/// <summary>
	/// Summary description for ITaskManager.
	/// </summary>
	public interface ITaskManager
	{
		TaskState	GetState(string taskId);
		/// <summary>
		/// The argument is a Flags value, so several states can be requested at once.
		/// </summary>
		string[]	GetTaskIDs(AsyncTaskState states);
		ITask		GetTaskObject(string taskId);
		string		Start(string taskId, string name, string assemblyName, string className, string methodName,  params object[] methodArguments);
		void		Stop(string taskId);
		void		Kill(string taskId);
		void		StopAll();

        /// <summary>
        /// Takes guids, while the other members take task IDs as strings.
        /// </summary>
        TaskState[] GetStates(System.Collections.Generic.IList<Guid> taskIDs);
	}

	/// <summary>
	/// Summary description for ITaskManager2.
	/// Note: This interface provides methods for an alpha release.  These methods will probably be 
	/// added to the next release of the ITaskManager interface.
	/// </summary>
	internal interface ITaskManager2 : ITaskManager
	{
		bool	WakeUp( string taskId );
	}
}
