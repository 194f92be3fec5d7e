using Brareza.NS.Targeting;

using Brareza.TaskManagement.TaskBasedPolicies;

namespace Brareza.TaskManagement.UI.DataProviders
{
	/// <summary>
	/// Status, compliance and remediation details for one resource under a policy. The Compliance
	/// value decides which total the owning target counts it in.
	/// </summary>
	public class PolicyResourceStatusData
	{
		#region Fields
		/// <summary>
		/// Read by the target's compliance count; any value other than Compliant, NonCompliant or
		/// Warning is counted as unknown.
		/// </summary>
		protected PolicyCompliance m_compliance;

		protected string m_status;
		protected string m_complianceStatus;
		protected string m_remediationStatus;
		/// <summary>
		/// Stored as given; nothing here checks that it is non-negative.
		/// </summary>
		protected int m_remediationAttempts;
		protected string m_name;
		protected string m_domain;
		#endregion Fields

		#region Properties
		public PolicyCompliance Compliance
		{
			get { return m_compliance; }
			set { m_compliance = value; }
		}

		/// <summary>
		/// Resource status, i.e. online/offline.
		/// </summary>
		public string Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		/// <summary>
		/// Resource's compliance status.
		/// </summary>
		public string ComplianceStatus
		{
			get { return m_complianceStatus; }
			set { m_complianceStatus = value; }
		}

		/// <summary>
		/// Resource's remediation status.
		/// </summary>
		public string RemediationStatus
		{
			get { return m_remediationStatus; }
			set { m_remediationStatus = value; }
		}

		/// <summary>
		/// Number of times the policy attempted to remediate the resource.
		/// </summary>
		public int RemediationAttempts
		{
			get { return m_remediationAttempts; }
			set { m_remediationAttempts = value; }
		}

		/// <summary>
		/// Resource's name in AD.
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Resource's domain in AD.
		/// </summary>
		public string Domain
		{
			get { return m_domain; }
			set { m_domain = value; }
		}
		#endregion Properties

		#region Constructor
		/// <summary>
		/// Leaves Compliance at its default and the strings null, so a resource built this way is
		/// counted by that default value.
		/// </summary>
		public PolicyResourceStatusData()
		{
		}


        public PolicyResourceStatusData(string name, string status, string complianceStatus, string remediationStatus, string domain, int remediationAttempts, PolicyCompliance compliance)
		{
			m_name=name;
			m_status = status;
			m_complianceStatus = complianceStatus;
			m_remediationStatus = remediationStatus;
			m_remediationAttempts = remediationAttempts;
			m_domain = domain;
            m_compliance = compliance;
		}
		#endregion Constructor
	}
}
