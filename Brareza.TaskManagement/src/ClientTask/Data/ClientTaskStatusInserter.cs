using System;
using System.Collections.Generic;
using Brareza.DotNetLib.Collections;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.ClientTask.Events;


namespace Brareza.TaskManagement.ClientTask.Data
{
	/// <summary>
	/// Batches client task status events into database transactions and reports success or failure
	/// through delegates set beforehand.
	/// </summary>
	[Obsolete("Obsoleted in 8.0. Will be merged with the interface IClientTaskStatusInserterV2 in a future release.")]
	public interface IClientTaskStatusInserter
	{
		/// <summary>
		/// Sets the maximum number of events to batch in a single database transaction.
		/// </summary>
		int MaximumEventsPerTransaction { get; set; }

		/// <summary>Sets the delegates that are informed about the successful insert of an event list and about failures.</summary>
		/// <param name="statusInsertFailureDelegate">Failure sink. </param>
		/// <param name="statusListInsertedDelegate">Success sink. </param>
		/// <remarks>
		/// Method obsoleted in 8.0. Will be removed in a future release. Please use the method
		/// <see cref="IClientTaskStatusInserterV2.SetEventDelegates">SetEventDelegates(StatusListInsertFailureDelegate, StatusListInsertedDelegate)</see>
		/// instead.
		/// </remarks>
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the method IClientTaskStatusInserterV2.SetEventDelegates instead.")]
		void SetEventDelegates(StatusInsertFailureDelegate statusInsertFailureDelegate, StatusListInsertedDelegate statusListInsertedDelegate);

		/// <summary>Fires off a client task instance event.</summary>
		/// <param name="listEvents"></param>
		/// <remarks>
		/// Method obsoleted in 8.0. Will be removed in a future release. Please use the method 
		/// <see cref="IClientTaskStatusInserterV2.ProcessEventList">ProcessEventList(List&lt;BrarezaServerStatusEvent&gt;, BrarezaServerStatusListType, out List&lt;BrarezaServerStatusEvent&gt;)</see>
		/// instead.
		/// </remarks>
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the method IClientTaskStatusInserterV2.ProcessEventList instead.")]
		void ProcessEventList(List<BrarezaServerStatusEvent> listEvents, BrarezaServerStatusListType type);
	}


	/// <summary>
	/// The new (v.8.0) version of the interface
	/// Will be merged to the interface IClientTaskStatusInserter in a future release.
	/// </summary>
	[Obsolete("Obsoleted in 8.0. Will be merged to the interface IClientTaskStatusInserter in a future release.")]
	public interface IClientTaskStatusInserterV2 : IClientTaskStatusInserter
	{
		/// <summary>Sets the delegates that are informed about the successful insert of an event list and about failures.</summary>
		/// <param name="statusInsertFailureDelegate">Failure sink. </param>
		/// <param name="statusListInsertedDelegate">Success sink. </param>
		void SetEventDelegates(
			StatusListInsertFailureDelegate statusInsertFailureDelegate,
			StatusListInsertedDelegate statusListInsertedDelegate);



		/// <summary>Fires off a client task instance event.</summary>
		/// <param name="listEvents">The event list </param>
		/// <param name="processedEvents">The processed event list</param>
		/// <returns>
		/// Size of the processed list
		/// </returns>
		int ProcessEventList(
			List<BrarezaServerStatusEvent> listEvents,
			BrarezaServerStatusListType type,
			out List<BrarezaServerStatusEvent> processedEvents);
	}

    [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the delegate 'StatusEventsDiscardedDelegate' instead.")]
	public delegate void StatusEventDiscardedDelegate(BrarezaServerStatusEvent evt, Exception e);

	/// <summary>
	/// Reports a whole list of discarded events with a single exception.
	/// </summary>
	public delegate void StatusEventsDiscardedDelegate(Exception ex, List<BrarezaServerStatusEvent> events);

    [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the delegate 'StatusListInsertFailureDelegate' instead.")]
	public delegate void StatusInsertFailureDelegate(EventInsertException e, List<BrarezaServerStatusEvent> failedList);

	/// <summary>
	/// The new delegate for error handling in v.8.0.
	/// </summary>
	public delegate void StatusListInsertFailureDelegate(
		EventsInsertException e, List<BrarezaServerStatusEvent> failedList);
}
