/*
 * Contract for a runnable task. ExecuteTask receives a Hashtable of arguments and an
 * ItemTaskState, and returns an untyped object.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace Brareza.NS.ItemTaskManagement
{
	[ Guid("CEA5519B-1619-4156-80C8-72FF1995B091") ]
	public interface IItemTask
	{
		
		bool IsStoppable { get; }
		
		object ExecuteTask( Hashtable taskArgs, ItemTaskState state );

		void Stop();
	}
}
