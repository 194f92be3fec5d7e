using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Parameters;
using Params=Brareza.Parameters;
using Brareza.Resource.StandardResources;

namespace Brareza.AssetContractCommon.Summary
{
	#region CountOfAssignedUsersSummaryCtrlFactory
	/// <summary>
	/// The CountOfAssignedUserSummaryCtrlFactory class will create the apropriate 
	/// count of assigned users summary control based on whether the resource is a department or a company.
	/// </summary>
	[Guid("C2B5BDB6-264F-470B-A76D-832418066ED2")]
	public class CountOfAssignedUserSummaryCtrlFactory : System.Web.UI.Control, INamingContainer, IResourceSummaryCtrl
	{
		/// <summary>
		/// Resource GUID.
		/// </summary>
		/// <value></value>
		public Guid ResourceGuid
		{
			get
			{
				return m_ResGuid;
			}
			set
			{
				m_ResGuid = value;
			}
		}

		private Guid m_ResGuid;
        
		
		/// <summary>
		/// Creates the child controls for this control.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first keeps a repeated call from adding a second child control.
			Controls.Clear();
            
			base.CreateChildControls();
			CountOfAssignedUsersSummaryCtrl ctrl = null;
			try
			{
				//get item 
				IItem item = Brareza.NS.ItemManagement.Item.GetItem( ResourceGuid );
				if( item is Department )
				{
					ctrl = new DepartmentCountOfAssignedUsersSummaryCtrl(); 
				}
				if( item is CompanyResource )
				{
					ctrl = new CompanyCountOfAssignedUsersSummaryCtrl();
				}
				// Also reached when GetItem returns null, since null matches neither type check.
				if ( ctrl == null )
				{
					throw new BrireRenInvalidParameterValueException("ResourceGuid must representing a department or company." );
				}
				ctrl.ResourceGuid = ResourceGuid ; 
				Controls.Add(ctrl);
			}
			catch(BrireRenInvalidParameterValueException)
			{
				throw;
			}
			catch( Exception )
			{
				throw;
			}

			// Only reached when a child was added; an exception leaves ChildControlsCreated unset
			// so creation is retried.
			ChildControlsCreated = true;
		}
	}
	#endregion
}
