/*
 * Contract for a disposable store of log records that may wrap an inner store. It takes batched
 * inserts and serves records by index, by Guid hash or as ranges, and it carries filter, priority
 * and sort settings, optional growth statistics and an event for inserted data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Transform;

namespace Brareza.LogViewer.Interfaces{
	public interface ILogDataStore : IDisposable {
		ILogDataStore	InnerStore {get;}
		
		void			Insert			(IList<LogData> data);

		LogData			Retrieve		(int index);
		LogData			Retrieve		(Guid hash);
		IList<LogData>	RetrieveRange	(int index, int length);
		/// <summary>
		/// This overload fills a caller-supplied array and returns an int, while the other returns
		/// a new list.
		/// </summary>
		int				RetrieveRange	(int index, int length, LogData[] results);

		int				DataHashToIndex	(Guid dataHash);

		void			Clear			();

		int				Count			{get;}
		int				MaxCount		{get;}
		int				Capacity		{get;}

		void			EnsureCapacity	(int size);

		LogFilterPair	Filters			{get; set;}
		PriorityFilter	PriorityFilter	{get; set;}

		event DataInsertedEventHandler	DataInserted;
		
		LogSortType		SortType		{get; set;}
		ListSortDirection SortOrder		{get; set;}
		/// <summary>
		/// Sets sort type and direction together in one call that returns a bool.
		/// </summary>
		bool			SetSort			(LogSortType t, ListSortDirection o);		

		bool			CollectStats	{get; set;}
		double			GrowSpeed		{get;}
		
		void			ClearStats		();
	}
}
