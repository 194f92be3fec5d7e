/*
 * Wraps a contract resource item whose dates and approval flag live in the first row of the
 * Inv_Standard_Contract_Information table in the item's Data. InformationOK loads that row lazily,
 * once, through m_GetInformation. The date, approval and day-count properties read the row through
 * InformationOK and fall back to defaults (DateTime.MinValue, false, int.MaxValue) when no row is
 * available. Status derives PRECOMMENCED, ACTIVE or EXPIRED by comparing StartDate and EndDate
 * with today, and Active and StatusString are both built on Status. The setters write into the
 * cached row, creating and adding a new row when none exists, while payment totals and counts are
 * read straight from the database by Guid.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Database;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

using Brareza.Resource;

using Brareza.AssetContractCommon.DataAccessLayer;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Contract
{
	// Basic Contract object is a representation of the contracts information stored in the Inv_Standard_Contract_Information dataclass

    [Serializable, Guid("A82B4140-7B64-469b-9711-ECED716A8B21")]
    public class BasicContract : ResourceItem, IBasicContract
	{
		#region Enums and Statics
		/// <summary>
		/// Shared by all instances; its properties look up localized status and error texts by key.
		/// </summary>
		private static BasicContractStrings resMgr = new BasicContractStrings(); // Emitted code
			
		/// <summary>
		/// Each property fetches its text on every access, from the resource set tied to the
		/// BasicContract type.
		/// </summary>
		private class BasicContractStrings:BrarezaResourceManager // Emitted code
		{
			public string STATUSSTRINGPRECOMMENCEMENT{get{return GetString("statusstringprecommencement");}}
			public string STATUSSTRINGACTIVE{get{return GetString("statusstringactive");}}
			public string STATUSSTRINGEXPIRED{get{return GetString("statusstringexpired");}}
			public string BADDATERANGEMESSAGE{get{return GetString("baddaterangemessage");}}
			public string ACCESSERRORMESSAGE{get{return GetString("accesserrormessage");}}
			public BasicContractStrings():base(typeof(Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract)){}
		}
		
		#region Status_Enum
		// Enumeration that relates a date status of Active, Expired, and hasn't yet commenced
		public enum STATUS_ENUM
		{
			/// <summary>
			/// Start date falls on tomorrow or a later day.
			/// </summary>
			PRECOMMENCED,
			/// <summary>
			/// Default value, also used when there is no row or no dates, and when today lies
			/// between the start and end days.
			/// </summary>
			ACTIVE,
			/// <summary>
			/// End date falls on a day before today.
			/// </summary>
			EXPIRED
		}
		#endregion

		#endregion

		#region private members
		// private members
		private bool m_GotInformation = false; //variable to indicate if the contract has already holds related data
		/// <summary>
		/// Holds the first row found by m_GetInformation or the row a setter created; it stays null
		/// until one of these happens, and while it is null InformationOK returns false.
		/// </summary>
		protected DataRow m_ContractInformation = null; //variable to hold the retrieved contract information
		#endregion

		#region constructor
		public BasicContract()
		{
			// Marks the item as a contract; subclass constructors run after this one and can
			// overwrite the type.
			ResourceTypeGuid = ContractConstants.constContractTypeGuid;
		}
		#endregion

		#region protected members
		// get Information method
		protected void m_GetInformation()
		{
			// Loads the contract row into m_ContractInformation; callers reach it through
			// InformationOK, which skips it once m_GotInformation is true.
			DataRowCollection Rows = null;

			//check for a valid table with row(s) in it
            ResourceDataClass dataClass = Data.ResourceDataClasses[ContractConstants.constStandardContractInformation] as ResourceDataClass;
            // Without the data class or read permission, the method leaves the flag false and
            // keeps any row already cached, so every later InformationOK call tries the load
            // again.
            if ((null == dataClass) || !(dataClass.CheckPermission(SecurityPermissionConstant.DataClassRead)))
            {
                m_GotInformation = false;
                return;
            }

			if ((this.Data != null) && (this.Data.Tables != null) && 
				(this.Data.Tables["Inv_Standard_Contract_Information"] != null))
			{
				Rows = this.Data.Tables["Inv_Standard_Contract_Information"].Rows;
					
				// When the table exists but is empty, m_ContractInformation stays null while the
				// flag below is still set, so later reads return defaults without reloading until
				// GotInfo is set back to false.
				if (Rows.Count > 0) // just use the first row
				{
					m_ContractInformation = Rows[0];
				}
			}
			m_GotInformation = true; // time wasting. shortcut for the next time all this info is accessed for this object
		}
		#endregion

		#region public members
		// Got Information property

        public bool GotInfo
        {
            // Setting this to false makes the next InformationOK call read the row from Data
            // again.
            get
            {
                return m_GotInformation;
            }
            set
            {
                m_GotInformation = value;
            }
        }

		// Active property
		public bool Active
		{
			get
			{
				// Delegates to Status, so for a contract whose end date precedes its start date
				// this getter throws instead of returning false.
				bool active = true;
				if(this.Status != BasicContract.STATUS_ENUM.ACTIVE)
					active = false;
				return(active);
			}
		}

		// Approved property
		public bool Approved
		{
			get
			{
				bool approved = false;
				
				// A missing row and a DBNull cell both read as not approved.
				if(this.InformationOK() && (m_ContractInformation["Approved"] != System.DBNull.Value))
					approved = (bool)m_ContractInformation["Approved"];
				
				return(approved);
			}
			set
			{
                // Writing requires the data class to exist (otherwise ArgumentException) and write
                // permission on it (otherwise ItemSecurityException); both messages include the
                // authenticated user's name.
                ResourceDataClass dataClass = Data.ResourceDataClasses[ContractConstants.constStandardContractInformation] as ResourceDataClass;
                if (null == dataClass)
                {
                    string authenticatedUserName = SecurityContextManager.GetAuthenticationNameFromContext();
                    string errorMessage = string.Format(resMgr.ACCESSERRORMESSAGE, authenticatedUserName);
                    throw new System.ArgumentException(errorMessage);
                }
                if (!dataClass.CheckPermission(SecurityPermissionConstant.DataClassWrite))
                {
                    string authenticatedUserName = SecurityContextManager.GetAuthenticationNameFromContext();
                    string errorMessage = string.Format(resMgr.ACCESSERRORMESSAGE, authenticatedUserName);
                    throw new ItemSecurityException(errorMessage);
                }
				if ( m_ContractInformation != null ) 
				{
					m_ContractInformation["Approved"] = value;
				} 
				else 
				{
					// InformationOK may load an existing row into m_ContractInformation; only when
					// it still finds none is a fresh row created and added to the table, so the
					// value below lands on a row that is part of Data.
					if (!this.InformationOK())
					{
						m_ContractInformation=this.Data.Tables["Inv_Standard_Contract_Information"].NewRow();
						m_ContractInformation.Table.Rows.Add(m_ContractInformation);
					}
					m_ContractInformation["Approved"] = value;
				}
			}
		}
			
		
		// AssignedTo property
		public Guid AssignedTo
		{
			get
			{                
                // A missing association type and an association with no resource both read as
                // unassigned.
                IResourceAssociations user = Data.ParentResourceAssociations[ContractConstants.constContractsAssignedUser];
                if (user == null || user.Resources.Count == 0)
                {
                    return Guid.Empty;
                }
                else
                {
                    return user.SingletonResource;
                }
			}
			set
			{                
                IResourceAssociations user = Data.ParentResourceAssociations[ContractConstants.constContractsAssignedUser];
                if (user == null)
                {
                    // Unlike in the getter, a missing association type is an error here.
                    throw new BrireRenException("Unable to find the Contract's Assigned User assocation type.");
                }

                // Existing assignments are removed first, so assigning Guid.Empty below leaves the
                // contract with no assigned user.
                if (user.Resources.Count > 0)
                {
                    user.Resources.Clear();
                }

                if (value == Guid.Empty)
                {
                    return;
                }
                
                user.SingletonResource = value;
			}
		}
		
		// DaysToExpire property
		public int DaysToExpire
		{
			get
			{
				// int.MaxValue signals that there is no row or no end date.
				int days = int.MaxValue;
				
				// Partial days round up toward positive infinity: an end 2.5 days ahead gives 3,
				// one 0.2 days past gives 0, and one 1.5 days past gives -1.
				if(this.InformationOK()  && (this.EndDate != DateTime.MinValue))
					days = Convert.ToInt32(System.Math.Ceiling((EndDate-System.DateTime.Now).TotalDays));
						
				return(days);
			}
		}
		
		// DaysToCommencement property
		public int DaysToCommencement
		{
			get
			{
				int days = int.MaxValue;
				
				// Uses the same rounding as DaysToExpire but measures to StartDate, so a start 0.1
				// days ahead gives 1.
				if(this.InformationOK() && (this.StartDate != DateTime.MinValue))
					days = Convert.ToInt32(System.Math.Ceiling((StartDate-System.DateTime.Now).TotalDays));
				return(days);
			}
		}

		// StartDate property
		public DateTime StartDate
		{
			get
			{
				DateTime startDate = DateTime.MinValue;
				
				// MinValue stands for both "no row" and "no start date"; DaysToCommencement and
				// Status treat it as unset.
				if(this.InformationOK() && (m_ContractInformation["Start Date"] != System.DBNull.Value))
					startDate = (DateTime)m_ContractInformation["Start Date"];
				
				return(startDate);
			}
			set
			{
				// Writes to the cached row, or else loads or creates one the same way the Approved
				// setter does.
				if ( m_ContractInformation != null ) 
				{
					m_ContractInformation["Start Date"] = value;
				} 
				else 
				{
					if (!this.InformationOK())
					{
						m_ContractInformation=this.Data.Tables["Inv_Standard_Contract_Information"].NewRow();
						m_ContractInformation.Table.Rows.Add(m_ContractInformation);
					}
					m_ContractInformation["Start Date"] = value;
				}
			}
		}
		
		// EndDate property
		public DateTime EndDate
		{
			get
			{
				DateTime endDate = DateTime.MinValue;
				
				if(this.InformationOK() && (m_ContractInformation["End Date"] != System.DBNull.Value))
					endDate = (DateTime)m_ContractInformation["End Date"];
				
				return(endDate);
			}
			set
			{
				if ( m_ContractInformation != null )
				{
					m_ContractInformation["End Date"] = value;
				}
				else 
				{
					if (!this.InformationOK())
					{
						m_ContractInformation=this.Data.Tables["Inv_Standard_Contract_Information"].NewRow();
						m_ContractInformation.Table.Rows.Add(m_ContractInformation);
					}
					m_ContractInformation["End Date"] = value;
				}
			}
		}
		
		// Status property
		public Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract.STATUS_ENUM Status
		{
			get
            {
                // Starts as ACTIVE, which is also the result when no row exists or neither date is
                // set.
                Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract.STATUS_ENUM status = STATUS_ENUM.ACTIVE;
                DateTime Today = System.DateTime.Today;
                DateTime TomorrowsStart = Today.AddDays(1);

                ArgumentOutOfRangeException ex = null;
                
                if (this.InformationOK())
                {
                    // An end before the start is logged and thrown as ArgumentOutOfRangeException,
                    // so Active and StatusString also throw for such a contract.
                    if ((this.StartDate != System.DateTime.MinValue) && (this.EndDate != System.DateTime.MinValue))
                    {
                        if (this.EndDate < this.StartDate)
                        {
                            ex = new ArgumentOutOfRangeException(resMgr.BADDATERANGEMESSAGE);
                            EventLog.ReportException(ex.Message, ex);
                            throw ex;
                        }
                    }

                    // Comparing with the start of tomorrow ignores the time of day: a start at
                    // 23:59 today counts as begun, while one at 00:00 tomorrow counts as not yet
                    // commenced.
                    if ((this.StartDate != System.DateTime.MinValue) && (this.StartDate >= TomorrowsStart))
                    {
                        status = STATUS_ENUM.PRECOMMENCED;
                    }
                    else
                    {
                        // Comparing with the start of today keeps an end at any time today, even
                        // 00:00, active; only an end on an earlier day is expired, and this check
                        // runs only when the contract has already commenced.
                        if ((this.EndDate != System.DateTime.MinValue) && (this.EndDate < Today))
                        {
                            status = STATUS_ENUM.EXPIRED;
                        }
                    }
                }

                return (status);
            }
		}

		// StatusString property
		public string StatusString
		{
			get
			{
				string statusString = null;
				
				// The three cases cover every value Status returns, so each status maps to its
				// localized text.
				switch(this.Status)
				{
					case BasicContract.STATUS_ENUM.ACTIVE:
					{
						statusString = resMgr.STATUSSTRINGACTIVE;
						break;
					}
					case BasicContract.STATUS_ENUM.PRECOMMENCED:
					{
						statusString = resMgr.STATUSSTRINGPRECOMMENCEMENT;
						break;
					}
					case BasicContract.STATUS_ENUM.EXPIRED:
					{
						statusString = resMgr.STATUSSTRINGEXPIRED;
						break;
					}
				}
				return(statusString);
			}
		}

		/// <summary>
		/// Gate for the row: it loads once through m_GetInformation, then reports whether a row is
		/// cached.
		/// </summary>
		protected bool InformationOK()
		{
			bool ret = false;

			if(!m_GotInformation)
			{
				this.m_GetInformation();
			}
			
			if(m_ContractInformation != null)
				ret = true;

			return(ret);
		}

		/// <summary>
		/// returns a sum of payments that are associated with this contract. includes associated contractpayments as requested
		/// </summary>
		/// <param name="bIncludeSubContracts">Includes associated contract payments.</param>
		/// <returns>Contract Payments Datatable</returns>
		public DataTable GetSummedPayments(bool bIncludeSubContracts)
		{
			DataTable mySummedPayments = new DataTable();
			// The context is disposed when the block ends, but the filled table stays usable
			// afterwards.
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// The stored procedure receives this item's Guid, the sub-contract flag and the
				// current UI culture name; the table's columns are whatever the procedure returns.
				string sql = "exec spSummedContractPayments @resourceGuid, @includeSubContracts, @cultureName";
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(sql);
				cmd.Parameters.AddWithValue("@resourceGuid", Guid);
				cmd.Parameters.AddWithValue("@includeSubContracts", bIncludeSubContracts);
				cmd.Parameters.AddWithValue("@cultureName", System.Globalization.CultureInfo.CurrentUICulture.Name);
				SqlDataAdapter adapter = (SqlDataAdapter)dbContext.CreateDataAdapter(cmd);
				adapter.Fill(mySummedPayments);
			}
			return mySummedPayments;
		}

		/// <summary>
		/// Counts the number of payments that have been made on this contract.
		/// </summary>
		/// <returns>Int</returns>
		public int GetNumberOfPayments()
		{
			// Counts the Inv_Cost_Items rows whose _ResourceGuid matches this item, passing the
			// condition as text built from the Guid.
			return AssetContractCommon.DataAccessLayer.CommonDAL.Instance.spCMDB_CountNWithCondition("Inv_Cost_Items", string.Format("_ResourceGuid = '{0}'",Guid));
		}
		#endregion
		
		#region protected methods

        /// <summary>
        /// Gets the tree node image.
        /// </summary>
        /// <param name="treeNodeImage">The tree node image.</param>
        /// <returns>The tree node image.</returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            // Returns the same fixed path whatever image kind is requested.
            return (@"/Brareza/AssetContractCommon/Images/ResourceTypes/document16.png");
        }

        /// <summary>
        /// Extends the summary page URL using the AssetContractSummary object for this item.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override string OnGetSummaryPageUrl(System.Collections.Hashtable args)
        {
            // An unsaved item with no Guid falls back to the base URL; otherwise
            // AssetContractSummary builds the URL from the Guid and the arguments.
            if (Guid == Guid.Empty)
            {
                return base.OnGetSummaryPageUrl(args);
            }

            AssetContractSummary summary = new AssetContractSummary();
            return summary.GetSummaryPageUrl(Guid, args);
        }
		#endregion
	}
}
