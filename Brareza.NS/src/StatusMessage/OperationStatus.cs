/*
 * Declares a stoppable-operation flag and a status interface built on it with Stop, Send overloads
 * taking params arguments, and Progress.
 */
using System;

namespace Brareza.NS.StatusMessage
{
	public interface IStoppableOperation
	{
		bool IsStopRequested	{ get; set;}
	}
	
	public interface IOperationStatus : IStoppableOperation
	{
		void Stop();
		void Send( System.Type resourceClass, string prefix, int e, string message, params object[] args );
        void Send(string prefix, int e, string message, params object[] args);
		void Send( string message, params object[] args );
		void Progress( OperationProgress now );
	}
}
