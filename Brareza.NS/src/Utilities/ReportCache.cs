using System;
using System.Linq;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// The server cache of report objects, whose sub-caches are kept within a size budget.
	/// </summary>
	public class ReportCache : ServerCache
	{
		/// <summary>
		/// Estimated bytes of report objects one sub-cache may hold after AdjustReportObjectCache.
		/// </summary>
		public const long MaxSubCacheSize = 64L * 1024 * 1024;

		public interface IReportObject
		{
			ReportObjectData ReportObjectData { get; }
			long Size { get; }
		}

		[Serializable]
		public class ReportObjectData
		{
			private DateTime m_lastTouched = DateTime.Now;

			public DateTime LastTouched
			{
				get { return m_lastTouched; }
			}

			public void Touch()
			{
				m_lastTouched = DateTime.Now;
			}
		}

		private static readonly ReportCache s_instance = new ReportCache();

		public static ReportCache Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// Drops the least recently touched report objects of a sub-cache until their sizes fit the budget.
		/// </summary>
		public void AdjustReportObjectCache( string subCacheKey )
		{
			lock ( m_subCaches )
			{
				SubCache sub = GetSubCache( subCacheKey, false );
				if ( sub == null )
					return;
				var reports = sub.Entries.Where( e => e.Value.Data is IReportObject ).Select( e => new { e.Key, Report = (IReportObject)e.Value.Data } ).OrderBy( r => r.Report.ReportObjectData.LastTouched ).ToList();
				long total = reports.Sum( r => r.Report.Size );
				foreach ( var r in reports )
				{
					if ( total <= MaxSubCacheSize )
						break;
					sub.Entries.Remove( r.Key );
					total -= r.Report.Size;
				}
			}
		}
	}
}
