using System;
using System.Collections.Generic;
using Brareza.NS.Targeting;
using Brareza.Resource;
using Brareza.TaskManagement.TaskBasedPolicies;

namespace Brareza.TaskManagement.UI.DataProviders
{
	/// <summary>
	/// This class represents data for a resource target that has policies applied.
	/// </summary>
	public class PolicyResourceTargetData
	{
		#region Protected Data
		protected string m_status;
		protected string m_name;
		protected string m_owner;
		protected Dictionary<Guid, PolicyResourceStatusData> m_resources;
		protected IResourceTarget m_resourceTarget;

		//we count the compliance based on the m_resource data.
		protected int m_nTotalCompliant = 0;
		protected int m_nTotalNonCompliant = 0;
		protected int m_nTotalWarning = 0;
		protected int m_nTotalUnknown = 0;
		protected bool m_bComplianceCounted = false;
		#endregion Protected Data

		#region Properties
		/// <summary>
		/// Resource target's current status
		/// </summary>
		public string Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		/// <summary>
		/// Resource target's name
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// If the resource target was imported and has an Active Directory domain, that name is here.
		/// </summary>
		public string Owner
		{
			get { return m_owner; }
			set { m_owner = value; }
		}

		/// <summary>
		/// The number of resources that have been determined to be compliant with the target's policies
		/// </summary>
		public int TotalCompliant
		{

			get
			{
                CountCompliance();
				return m_nTotalCompliant;
			}
		}
		/// <summary>
		/// The number of resources that have been determined to be non-compliant with the target's policies.
		/// </summary>
		public int TotalNonCompliant
		{
			get 
			{
                CountCompliance();
                return m_nTotalNonCompliant;
			}
		}

		/// <summary>
		/// The number of resources that have been determined to have warnings for the target's policies.
		/// This could mean that the resource needed to attempt more than the specified number of remediation attempts.
		/// </summary>
		public int TotalWarning
		{
			get 
			{
				CountCompliance();
				return m_nTotalWarning;
			}
		}

		/// <summary>
		/// The number of resources that have been determined not to be in compliance because we do not know their status, for example, they may not have reported in yet.
		/// </summary>
		public int TotalUnknown
		{
			get 
			{
                CountCompliance();
				return m_nTotalUnknown;
			}
		}

		/// <summary>
		/// Integer division truncates toward zero. For example, 2 compliant of 3 resources gives
		/// 66, not 67.
		/// </summary>
		public int PercentCompliant
		{
			get 
			{
				int index = 0;
				// Guards against division by zero; an empty or null dictionary yields 0.
				if ((null != m_resources) && (0!=m_resources.Count))
				{
                    // Divides by the current Resources.Count while TotalCompliant may come from an
                    // earlier count. If the dictionary has changed since then, the result can
                    // exceed 100.
                    index = (TotalCompliant * 100) / m_resources.Count;
				}
				return index;
			}
		}

        public int PercentNonCompliant
        {
            get
            {
                int index = 0;
                if ((null != m_resources) && (0 != m_resources.Count))
                {
                    index = (TotalNonCompliant * 100) / m_resources.Count;
                }
                return index;
            }
        }

        /// <summary>
        /// Unknown and warning are combined. Because each percentage truncates on its own, the
        /// three percentages can sum to less than 100. For example, 1 of 3 in each bucket gives 33
        /// + 33 + 33 = 99.
        /// </summary>
        public int PercentUnknownOrWarning
        {
            get
            {
                int index = 0;
                if ((null != m_resources) && (0 != m_resources.Count))
                {
                    // The numerator multiplies by 100 before dividing, so it overflows int only
                    // for counts above about 21 million.
                    index = ((TotalUnknown+TotalWarning) * 100) / m_resources.Count;
                }
                return index;
            }
        }


		/// <summary>
		/// The resource target associated with this data.
		/// </summary>
		public IResourceTarget ResourceTarget
		{
			get { return m_resourceTarget; }
			set { m_resourceTarget = value; }
		}

		/// <summary>
		/// All of the known resources that this target applies to and the policies for the target.
		/// </summary>
		public Dictionary<Guid, PolicyResourceStatusData> Resources
		{
			get { return m_resources; }
			set { m_resources = value; }
		}
		#endregion Properties
        
        #region Constructor
        public PolicyResourceTargetData()
		{
		}

        /// <summary>
        /// Create a PolicyResourceTargetData object with the initial values specified, and sets all counts to 0 initially.
        /// </summary>
        /// <param name="name">Resource target's name</param>
        /// <param name="status">Resource target's current status</param>
        /// <param name="owner">If the resource target was imported and has an Active Directory domain, that name is here.</param>
        /// <param name="resourceTarget">The resource target associated with this data.</param>
        /// <param name="resources">All of the known resources that this target applies to and the policies for the target.</param>
        public PolicyResourceTargetData(string name, string status, string owner, IResourceTarget resourceTarget, Dictionary<Guid, PolicyResourceStatusData> resources)
		{			
			m_name = name;
			m_status = status;
            m_owner = owner;
			m_resourceTarget = resourceTarget;
			m_resources = resources;			
        }
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Count all the compliance numbers
		/// </summary>
        protected void CountCompliance()
        {
            // Guards against adding to the counters twice, since every total getter calls this
            // method.
            if (!m_bComplianceCounted)
            {
                // A null dictionary still marks the counts as done, so they stay 0 even if
                // Resources is assigned later.
                if (m_resources != null)
                {
                    foreach (PolicyResourceStatusData data in m_resources.Values)
                    {
                        if (PolicyCompliance.Compliant == data.Compliance)
                        {
                            m_nTotalCompliant++;
                        }
                        else if (PolicyCompliance.NonCompliant == data.Compliance)
                        {
                            m_nTotalNonCompliant++;
                        }
                        else if (PolicyCompliance.Warning == data.Compliance)
                        {
                            m_nTotalWarning++;
                        }
                        else
                        {
                            m_nTotalUnknown++;
                        }

                    }
                }
                m_bComplianceCounted = true;
            }
        }
        #endregion Methods
    }
}
