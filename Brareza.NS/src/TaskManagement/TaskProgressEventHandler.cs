using System;

namespace Brareza.NS.TaskManagement
{
	/// <summary>
	/// Summary description for TaskProgressEventHandler.
	/// </summary>
	[Serializable]
	public delegate void TaskProgressEventHandler( byte percentComplete, 
		int status, string progressDescription );
}
