/*
 * Wraps a DataSet already in memory so it can be used as a query. RunQuery merges the stored set
 * into the caller's DataSet, FillSchema hands back the same set, and Query returns the first
 * table's name. The resolved query string and all XML serialization throw.
 */
using System;
using Brareza.NS.Exceptions;
using System.Data;

namespace Brareza.NS.StandardItems.Query
{
	#region DummyQuery
	
	[Serializable()]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class DummyQuery : QueryBase
	{
		ParameterArray parameterArray;

		DataSet result;

		public DummyQuery( DataTable dt )
		{
			// Tables can only belong to one dataset
			DataSet ds;
			// A table that already belongs to a DataSet cannot be added to another one, so its
			// owning set is reused. Query then names the first table of that set, which need not
			// be dt.
			if( dt.DataSet == null )
			{
				ds = new DataSet();
				ds.Tables.Add( dt );
			}
			else
			{
				ds = dt.DataSet;
			}

			result = ds;

			parameterArray = new ParameterArray();
			
			this.myDrilldowns = new DrilldownArray();
			
			// give it one gridview so it will be not completely a wash.
			Views.Add( new GridView() );
		}

		public DummyQuery( DataSet ds )
		{
			result = ds;

			parameterArray = new ParameterArray();
			
			this.myDrilldowns = new DrilldownArray();

			// give it one gridview so it will be not completely a wash.
			Views.Add( new GridView() );
		}

		public override string ResolvedQueryString
		{
			get
			{
				throw new BrireRenException("Can not get ResolvedQueryString for a dummy query");
			}
		}

		public override void RunQuery(System.Data.DataSet ds)
		{
			ds.Merge( result );
		}

		/// <summary>
		/// The stored DataSet instance itself is returned, not a copy. Changes made by the caller
		/// appear in later RunQuery merges.
		/// </summary>
		public override void FillSchema(out DataSet ds)
		{
			ds = result;
		}
		
		public override string Query
		{
			// This throws if the stored DataSet has no tables.
			get { return result.Tables[0].TableName; }
		}

		public override void FromXml( string xmlString ) 
		{
			throw new BrireRenException("Can not XML serialize a dummy query.");
		}

		public override void FromXml(System.Xml.XmlNode node)
		{
			throw new BrireRenException("Can not XML serialize a dummy query.");
		}

		public override string ToXml()
		{
			throw new BrireRenException("Can not XML serialize a dummy query.");
		}

		public override void ToXml(System.Xml.XmlWriter xw)
		{
			throw new BrireRenException("Can not XML serialize a dummy query.");
		}
	}
	#endregion
}
