/*
 * Computes one policy's compliance totals when it is constructed. The total comes from resolving
 * the policy's scope, and the compliant, warning and noncompliant counts come from a stored
 * procedure's first row. Unknown is whatever part of the total those three do not cover. The
 * properties only read these fixed numbers, and GetSummaryText formats them into a resource
 * string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.Targeting;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;

namespace Brareza.TaskManagement.TaskBasedPolicies
{
	public class 
		TaskBasedPolicyData
	{
		private int m_total = 0;
		private int m_compliant = 0;
		private int m_nonCompliant = 0;
		private int m_unknown = 0;
		private int m_warning = 0;

		public int TotalCount
		{
			get { return m_total; }
		}

		public int CompliantCount
		{
			get { return m_compliant; }
		}

		public int NonCompliantCount
		{
			get { return m_nonCompliant; }
		}

		public int UnknownCount
		{
			get { return m_unknown;	}
		}

		public int Warning
		{
			get { return m_warning; }
		}

		/// <summary>
		/// Integer division truncates: with 7 resources, 1 unknown and 1 warning, (2 * 100) / 7
		/// gives 28, so the three percentages can sum to less than 100. A zero total yields 0
		/// instead of dividing by zero.
		/// </summary>
		public int PercentUnknownOrWarning
		{
			get
			{
				int result = 0;
				if( m_total != 0 )
				{
					result = ( ( m_unknown + m_warning ) * 100 ) / m_total;
				}

				return result;
			}
		}

		public int PercentNonCompliant
		{
			get
			{
				int result = 0;
				if( m_total != 0 )
				{
					result = ( m_nonCompliant  * 100 ) / m_total;
				}

				return result;
			}
		}

		public int PercentCompliant
		{
			get
			{
				int result = 0;
				if( m_total != 0 )
				{
					result = ( m_compliant * 100 ) / m_total;
				}

				return result;
			}
		}

		private Guid m_policyGuid = Guid.Empty;

		public 
			TaskBasedPolicyData( Guid policyGuid )
		{
			if( policyGuid == Guid.Empty ) 
			{
				throw new ArgumentException( "The argument is empty.", "policyGuid" );
			}

			m_policyGuid = policyGuid;

			// All counts are loaded here, once; nothing in this class refreshes them afterwards.
			PopulateComplianceTotals();
		}


		public string GetSummaryText()
		{
			return string.Format(Resources.GetString("taskBasedPolicySummary"), TotalCount, PercentCompliant, PercentNonCompliant, PercentUnknownOrWarning );
		}

		private void PopulateComplianceTotals()
		{
			IItem policy = Item.GetItem<IItem>( m_policyGuid );

			// The policy item must implement IScopeConsumer or the cast throws; the total is the
			// number of keys in the resolved map.
			m_total = ( ( IScopeConsumer )policy ).ResolveResources().Keys.Count;
			//Now determine the compliance
            DataTable dt = new DataTable();

			using( DatabaseContext dc = DatabaseContext.GetContext() )
			{
                using( SqlCommand cmd = ( SqlCommand )dc.CreateCommand() )
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "CtsGetPolicyComplianceTotalsByPolicyGuid";

					cmd.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = m_policyGuid;

					using( SqlDataAdapter sda = new SqlDataAdapter() )
					{
						sda.SelectCommand = cmd;
						sda.Fill( dt );							
					}				
				}
			}
			// With no rows, every count but the total stays zero, unknown included; a NULL column
			// likewise leaves its count at zero.
			if( dt.Rows.Count > 0 )
			{
				if( !dt.Rows[ 0 ].IsNull( "Compliant" ) )
				{
					m_compliant = Convert.ToInt32( dt.Rows[ 0 ][ "Compliant" ] );
				}
				if( !dt.Rows[ 0 ].IsNull( "Warning" ) )
				{
					m_warning = Convert.ToInt32( dt.Rows[ 0 ][ "Warning" ] );
				}
				if( !dt.Rows[ 0 ].IsNull( "Noncompliant" ) )
				{
					m_nonCompliant = Convert.ToInt32( dt.Rows[ 0 ][ "Noncompliant" ] );
				}

				//Unknown = TotalCount - ( compliant + warning + noncompliant )
			
				m_unknown = m_total - (m_compliant + m_warning + m_nonCompliant );
				// The reported counts can exceed the resolved total, e.g. total 10 against 6 + 2 +
				// 5 = 13 gives -3, so unknown is clamped to 0.
				if( m_unknown < 0 ) 
				{
					m_unknown = 0;
				}
			}
		}
	}
}
