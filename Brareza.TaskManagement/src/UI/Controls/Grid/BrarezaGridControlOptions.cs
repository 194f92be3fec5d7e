using System;
using System.Xml;

using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	[Serializable]
	public class BrarezaGridControlOptions
	{
		protected BrarezaGridColumnCollection m_columns = new BrarezaGridColumnCollection();
		public BrarezaGridColumnCollection Columns
		{
			get { return m_columns; }
		}

		protected string m_sortColumn = string.Empty;
		public string SortColumn
		{
			get { return m_sortColumn;  }
			set { m_sortColumn = value ?? string.Empty; }
		}

		protected bool m_bSortAscending = true;
		public bool SortAscending
		{
			get { return m_bSortAscending;  }
			set { m_bSortAscending = value; }
		}

		protected string m_filter = string.Empty;
		public string Filter
		{
			get { return m_filter;  }
			set { m_filter = value ?? string.Empty; }
		}

		// -1: no grouping; otherwise the index of the column grouped by.
		protected int m_groupBy = -1;
		public int GroupBy
		{
			get { return m_groupBy;  }
			set { m_groupBy = value; }
		}

		protected int m_maxRows = 100;
		public int MaxRows
		{
			get { return m_maxRows;  }
			set { m_maxRows = value; }
		}

		public void AddColumn( string name, string dataColumn, string template, int width, bool visible, bool renderClientSide, bool allowGroupBy )
		{
			m_columns.Add( new BrarezaGridColumn( name, dataColumn, template, width, visible, renderClientSide, allowGroupBy ) );
		}

		public void AddColumn( string name, string dataColumn, string template, string groupByTemplate, int width, bool visible, bool renderClientSide, bool allowGroupBy )
		{
			m_columns.Add( new BrarezaGridColumn( name, dataColumn, template, groupByTemplate, width, visible, renderClientSide, allowGroupBy ) );
		}

		public void ToXml( XmlWriter wr )
		{
			using( new ElementWriter( wr, "gridOptions" ) )
			{
				wr.WriteAttributeString( "sortColumn", m_sortColumn );
				wr.WriteAttributeString( "sortAscending", m_bSortAscending.ToString() );
				wr.WriteAttributeString( "filter", m_filter );
				wr.WriteAttributeString( "groupBy", m_groupBy.ToString() );
				wr.WriteAttributeString( "maxRows", m_maxRows.ToString() );
				foreach( BrarezaGridColumn column in m_columns )
				{
					column.ToXml( wr );
				}
			}
		}

		// Reads the "gridOptions" element the reader stands on and its "column" children.
		public void FromXml( XmlReader r )
		{
			m_sortColumn = r.GetAttribute( "sortColumn" ) ?? string.Empty;
			m_bSortAscending = BoolOps.Str2Bool( r.GetAttribute( "sortAscending" ), true );
			m_filter = r.GetAttribute( "filter" ) ?? string.Empty;
			m_groupBy = IntOps.Str2Int( r.GetAttribute( "groupBy" ), -1 );
			m_maxRows = IntOps.Str2Int( r.GetAttribute( "maxRows" ), 100 );

			m_columns = new BrarezaGridColumnCollection();
			if( r.IsEmptyElement )
			{
				return;
			}
			int depth = r.Depth;
			while( r.Read() && r.Depth > depth )
			{
				if( XmlNodeType.Element == r.NodeType && "column" == r.LocalName )
				{
					BrarezaGridColumn column = new BrarezaGridColumn();
					column.FromXml( r );
					m_columns.Add( column );
				}
			}
		}
	}
}
