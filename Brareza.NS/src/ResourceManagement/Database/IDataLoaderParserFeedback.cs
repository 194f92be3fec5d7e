using System.Data;

namespace Brareza.NS.ResourceManagement.Database
{
    public interface IDataLoaderParserFeedback
    {
		/// <summary>
		/// Returns the schema-qualified table name in the format:
		/// &lt;Table Name&gt;&lt;Resource GUID&gt;
		/// </summary>
		string FullTableName { get; }

        /// <summary>
        /// When RequiresEventTime is true, EventTimeOrdinal gives the event time column's position
        /// and IsEventTimeSet records whether it has been filled.
        /// </summary>
        bool RequiresEventTime { get; }

		int EventTimeOrdinal { get; }		
		bool IsEventTimeSet { get; set; }

        /// <summary>
        /// vtype decides whether v is written as given, as NULL or as the column default. quoted
        /// marks whether the value is quoted.
        /// </summary>
        void AddValue( DataColumn col, int ord, object v, DataLoaderInserterColumnValue vtype, bool quoted );
    }
}
