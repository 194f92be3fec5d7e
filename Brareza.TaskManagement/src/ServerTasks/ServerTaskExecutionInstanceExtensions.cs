/*
 * Extension methods that set and test the stop event held in a server task instance's
 * CurrentState. A missing instance or state counts as already stopped: SetStop returns false and
 * IsStopped returns true.
 */
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.ServerTasks
{
	public static class ServerTaskExecutionInstanceExtensions
	{
		public static bool SetStop( this IServerTaskExecutionInstance me )
		{
			if ( me == null ) return false;

			ServerTaskInstanceState state = me.CurrentState;
			if ( state == null ) return false;

			return SafeOps.Set( state.EventStop );
		}

		public static bool IsStopped( this IServerTaskExecutionInstance me )
		{
			if ( me == null ) return true;

			ServerTaskInstanceState state = me.CurrentState;
			if ( state == null ) return true;

			// Passes a zero timeout, so the event is checked without waiting. The overload below
			// waits up to ms.
			return SafeOps.WaitOne( state.EventStop, 0, true );
		}

		public static bool IsStopped( this IServerTaskExecutionInstance me, int ms )
		{
			if ( me == null ) return true;

			ServerTaskInstanceState state = me.CurrentState;
			if ( state == null ) return true;

			return SafeOps.WaitOne( state.EventStop, ms, true );
		}
	}
}
