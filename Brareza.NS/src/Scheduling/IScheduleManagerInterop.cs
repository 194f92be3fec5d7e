/*
 * Disposable task store keyed by name: tasks are read, written, deleted, run and enabled by name,
 * and passed as XML strings. One GetTasks overload returns a single string, and the other takes a
 * dictionary of definitions and returns one.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for IScheduleManagerInterop.
	/// </summary>
	[ Guid("1B71CB02-61CA-4b47-8F5A-DB41C56D7A73") ]
	public interface IScheduleManagerInterop : IDisposable
	{
		String GetTask( String taskName );
		void SetTask( String taskName, String xml );

		List<String> GetTaskNames();
		String GetTasks( bool includeTaskXml );
		IDictionary<String, IInteropTaskDefinition> GetTasks( IDictionary<String, IInteropTaskDefinition> map, bool includeTaskXml );

		void DeleteTask( String taskName );
		void RunTask( String taskName );
		bool Enable( String taskName, bool enable );
	}
}
