/*
 * Parses a request XML document and hands each element child of its root, with its lowercased
 * name, to Get or Load hooks that derived classes fill in. An optional max attribute on the root
 * sets a request budget shared by all children. WithMaxRequests caps each child's fetch at the
 * smaller of that budget and the child's own maxRequests value, then subtracts the rows returned,
 * so later children get only what is left. Convert turns a loaded DataSet into a Hashtable keyed
 * by table name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Brareza.Diagnostics.Utility;

namespace Brareza.TaskManagement.DAL
{
    /// <summary>
    /// Abstract data access layer to return data as requested by GetTaskRequests XML.
    /// </summary>
    /// <example>
    /// &lt;tasks all="y" upgrades="y"&gt;
    ///		&lt;replication maxRequests="100"&gt;&lt;/replication&gt;
    ///		&lt;rcs maxRequests="10"&gt;&lt;/rcs&gt;
    /// &lt;/tasks&gt;
    /// </example>
    internal abstract class GetTaskRequestsData : IDisposable
    {
	    private readonly XmlDocument _document;
		public readonly string LogCategory;
		public readonly Guid TaskServerGuid;
		public readonly int Verbosity;
		public int MaxRequests;

        protected GetTaskRequestsData( Guid taskServerGuid, string requestXml, string logCategory, int verbosity = 0 )
        {
	        LogCategory = logCategory;
	        Verbosity = verbosity;
			TaskServerGuid = taskServerGuid;
            // The XmlResolver is cleared so the parser resolves no external entities or DTDs.
            _document = new XmlDocument { XmlResolver = null };
			_document.LoadXml( requestXml );
			// A missing max attribute yields -1, which GetMax treats as no overall budget.
			MaxRequests = XmlHelper.GetAttrInt( Root, "max", -1 );
			Nodes = Root != null ? Root.SelectNodes( "*" ) : null;
        }

        private XmlElement Root => _document?.DocumentElement;

        public XmlNodeList Nodes { get; private set; }

        public bool IsEmpty => Nodes == null || !(Nodes.Count > 0);

	    void IDisposable.Dispose()
	    { }

        private static int RowCount( DataTable dt )
        {
	        if( dt == null )
	        {
		        // A null table counts as zero rows, so a skipped call leaves the budget unchanged.
		        return 0;
	        }
	        return dt.Rows.Count;
        }
        
        public DataTable WithMaxRequests(XmlNode xr, Func<int, DataTable> action)
		{
			int max = GetMax( xr );
			DataTable dt = max > 0
				? action(max)
				: null;
			// The budget is reduced only when one was set, so -1 stays -1. Example: with a budget
			// of 100 and 7 rows returned, the budget becomes 93.
			if( MaxRequests > 0 )
			{
				MaxRequests = Math.Max( 0, MaxRequests - RowCount( dt ) );
			}
			return dt;
		}

        public TV WithMaxRequests<T,TV>(XmlNode xr, Func<int,TV> action) where TV : ICollection<T>
		{
			int max = GetMax( xr );
			if( max > 0 )
			{
				TV res = action( max );
				// A null or empty result becomes default(TV) and leaves the budget untouched. The
				// DataTable overload instead returns empty tables as they are.
				if( res != null && res.Count > 0 )
				{
					if( MaxRequests > 0 )
					{
						MaxRequests = Math.Max( 0, MaxRequests - res.Count );
					}
					return res;
				}
			}
			return default(TV);
        }

		private int GetMax(XmlNode xr)
		{
			int big = MaxRequests >= 0
				? MaxRequests
				: -1;
			int small = XmlHelper.GetChildInt( xr, "maxRequests", -1 );

			int res;
			// Takes the smaller limit and treats negatives as absent. Budget 100 with child 10
			// gives 10, budget 5 with child 10 gives 5, and budget -1 with child 10 gives 10. A
			// budget worn down to 0 yields 0, which stops further fetches.
			if( small < 0 )
			{
				res = big;
			}
			else if( big < 0 || small <= big )
			{
				res = small;
			}
			else
			{
				res = big;
			}

			// When neither limit is set, the fetch is capped at 5000.
			if( res < 0 )
			{
				res = 5000;
			}
			return res;
		}

        public static List<Guid> DeserializeGuidList( XmlNode node )
        {
            if( node == null ) return null;

            // XmlSerializer uses ArrayOfGuid as the root name for List<Guid>, so such a child is
            // deserialized directly. Otherwise GUIDs are parsed from the node's text.
            XmlNode node2 = node.SelectSingleNode( "ArrayOfGuid" );
            if( null != node2 )
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof (List<Guid>));
                return (List<Guid>) mySerializer.Deserialize( new StringReader( node2.OuterXml ) );
            }

            string input = node.InnerText;
            // The initial capacity is estimated from the text length: 76 characters gives 76 / 38
            // + 1 = 3.
            return GuidOps.AllGuids( new List<Guid>( input.Length / 38 + 1 ), input, true, false );
        }

        public virtual object Convert(DataTable dt, string name)
        {
	        return dt;
        }

	    public virtual Hashtable Convert(DataSet ds)
	    {
			Hashtable res = new Hashtable();
		    if( ds != null && ds.Tables.Count > 0 )
		    {
			    foreach( DataTable dt in ds.Tables )
			    {
				    if( dt != null && dt.Rows.Count > 0 )
				    {
					    // Names are lowercased to match the lowercased node names. If two tables
					    // lowercase to the same name, the later one overwrites the earlier one.
					    string name = ( dt.TableName ?? string.Empty ).ToLowerInvariant();
					    object val = Convert( dt, name );
						if( val != null )
					    {
						    res[ name ] = val;
					    }
				    }
			    }
		    }
		    return res;
	    }

	    public virtual void Load(DataSet result, XmlNode xr, string name)
	    {
	    }

		protected virtual void Get(Hashtable result, XmlNode xr, string name)
		{
		}

		public virtual Hashtable Get()
		{
			Hashtable result = new Hashtable();
			if( IsEmpty )
			{
				return result;
			}
			// Children are dispatched in document order. The base hook is empty, so results come
			// only from overrides.
			foreach( XmlNode xr in Nodes )
			{
				string node = xr.Name.ToLowerInvariant();
				Get(result, xr, node);
			}
			return result;
		}

        public virtual DataSet Load()
        {
            // The invariant locale keeps string comparison and sorting in the tables independent
            // of the current culture.
            DataSet result = new DataSet { Locale = CultureInfo.InvariantCulture };
            if( IsEmpty )
            {
                return result;
            }
            foreach( XmlNode xr in Nodes )
            {
                string node = xr.Name.ToLowerInvariant();
	            Load(result, xr, node);
            }
            return result;
        }
    }

	internal static class GetTaskRequestsDataExtensions
	{
		public static void Add(this DataSet me, DataTable dt, string name, bool onlyNotEmpty = true)
		{
			if( dt != null )
			{
				// Empty tables are dropped unless onlyNotEmpty is false. Adding a name already
				// present in the set makes DataTableCollection.Add throw.
				if( !onlyNotEmpty || dt.Rows.Count > 0 )
				{
					dt.TableName = name;
					me.Tables.Add( dt );
				}
			}
		}
	}
}
