/*
 * Orders LogData entries by the sort type that Resort copies from Transform, or by date when no
 * Transform is set, so Resort has to run before a sort picks up a new type. Ties fall back to
 * date, tick count, position and finally DataHash, and the result is negated unless the direction
 * is ascending; the default direction is descending. Guid keys are compared by retrieving their
 * entries from the transform's inner store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.UI.Controls;


namespace  Brareza.LogViewer.Constructs
{
	public class ReversibleLogComparer : SortDirectionComparer<LogData>, ITransformComparer, IComparer<System.Guid>
	{
		static 	 readonly CaseInsensitiveComparer           StringComparer = CaseInsensitiveComparer.Default;

		LogSortType                                 _sortType;

		public ReversibleLogComparer() : base(ListSortDirection.Descending)
		{
		}

		public   ILogDataStore Transform { get; set; }

		#region IComparer<System.Guid> Members

		public int Compare(System.Guid a, System.Guid b)
		{
			var ds = Transform.InnerStore;
			return ds == null ? 0 : Compare(ds.Retrieve(a), ds.Retrieve(b));
		}

		#endregion


		/// <summary>
		/// Each step returns only -1 or 1 rather than the difference, so long differences such as
		/// tick counts never have to fit into an int.
		/// </summary>
		static int CompareDates(LogData xK, LogData yK)
		{
			long l;

			l = xK.Date.Ticks - yK.Date.Ticks;
			if (l != 0)
			{
				return l < 0 ? -1 : 1;
			}

			l = (long)xK.TickCount - yK.TickCount;
			if (l != 0)
			{
				return l < 0 ? -1 : 1;
			}

			l = (long)xK.Position - yK.Position;
			if (l != 0)
			{
				return l < 0 ? -1 : 1;
			}

			return 0;
		}

		public override void Resort()
		{
			_sortType = Transform != null ? Transform.SortType : LogSortType.Date;
		}

		public override int Compare(LogData a, LogData b)
		{

			// We have a single null
			if (a == null || b == null)
			{
				// A null on either side compares as equal.
				return 0;
			}

			int cr;

			switch (_sortType)
			{
				case LogSortType.Description:
					cr = StringComparer.Compare(a.Description, b.Description);
					if (cr == 0)
					{
						cr = CompareDates(a, b);
					}
					break;
				case LogSortType.Source:
					cr = StringComparer.Compare(a.Source, b.Source);
					if (cr == 0)
					{
						cr = CompareDates(a, b);
					}
					break;
				case LogSortType.Process:
					// The column compared follows the grid's ShowProcess setting: process name
					// when it is set, module otherwise.
					cr = LogGridViewData.ShowProcess ?
										   StringComparer.Compare(a.ProcessName, b.ProcessName) :
										   StringComparer.Compare(a.Module, b.Module);
					if (cr == 0)
					{
						cr = CompareDates(a, b);
					}
					break;
				case LogSortType.Tid:
					// Tid and Tid2 compare opposite ids: with ShowPID set, Tid uses the process id
					// and Tid2 the thread id, and the reverse when it is clear.
					cr = LogGridViewData.ShowPID ? 
						a.ProcessId - b.ProcessId : 
						a.ThreadId - b.ThreadId;
					if (cr == 0)
					{
						cr = CompareDates(a, b);
					}
					break;
				case LogSortType.Tid2:
					cr = LogGridViewData.ShowPID ? 
						a.ThreadId - b.ThreadId : 
						a.ProcessId - b.ProcessId;
					if (cr == 0)
					{
						cr = CompareDates(a, b);
					}
					break;
				default:
					cr = CompareDates(a, b);
					break;
			}

			if (cr == 0)
			{
				cr = a.Position.CompareTo(b.Position);
			}

			if (cr == 0)
			{
				cr = a.DataHash.CompareTo(b.DataHash);
			}

			if (cr != 0 && SortDirection != ListSortDirection.Ascending)
			{
				cr = -cr;
			}

			return cr;
		}

		public System.Guid GetValue(LogData key)
		{
			// A null entry maps to Guid.Empty.
			return key == null ? System.Guid.Empty : key.DataHash;
		}

	}
}
