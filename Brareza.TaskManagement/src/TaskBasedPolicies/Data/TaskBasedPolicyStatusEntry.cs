/*
 * Two plain data holders, each describing one resource's state under a task-based policy: the
 * resource, its compliance, a status text, a remediation attempt count and the target it came
 * through. The two classes differ only in the type of the resource field. The first holds an
 * IResource and is marked obsolete, so any use of it draws a compiler warning that points to the
 * second, which holds a TaskTargetDeviceEntry. Either class can be built empty and filled through
 * its setters, or filled all at once by its five-argument constructor. Nothing is validated, so
 * every reference field may be null.
 */
using System;
using Brareza.Resource;
using Brareza.NS.Targeting;
using Brareza.NS.Security;
using Brareza.DotNetLib;
using Brareza.Database;
using System.Data.SqlClient;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.TaskBasedPolicies.Data
{
	/// <summary>
	/// Obsolete without the error flag, so code that uses this class still compiles and only gets a
	/// warning naming TaskBasedPolicyStatusEntryEx.
	/// </summary>
	[Obsolete("This class is no longer used.  Use TaskBasedPolicyStatusEntryEx instead.")]
	public class TaskBasedPolicyStatusEntry
	{
        protected IResource m_resource;
        public IResource Resource
        {
            set { m_resource = value; }
            get { return m_resource; }
        }

        protected PolicyCompliance m_compliance;
        public PolicyCompliance Compliance
        {
            set { m_compliance = value; }
            get { return m_compliance; }
        }

        protected string m_status;
        public string Status
        {
            set
            {
                m_status = value;
            }
            get
            {
                return m_status;
            }
        }

        /// <summary>
        /// Plain int with no range check, so a caller can store zero or a negative count.
        /// </summary>
        protected int m_nRemediationAttempts;
        public int RemediationAttempts
        {
            set { m_nRemediationAttempts = value; }
            get { return m_nRemediationAttempts; }
        }

        protected IResourceTarget m_target;
        public IResourceTarget Target
        {
            get
            {
                return m_target;
            }
            set
            {
                m_target = value;
            }
        }
	
		public TaskBasedPolicyStatusEntry()
		{			
		}

        /// <summary>
        /// Copies the arguments straight into the fields with no null checks, so a null resource or
        /// target is kept as given.
        /// </summary>
        public TaskBasedPolicyStatusEntry(IResource resource, PolicyCompliance compliance, string status, int nRemediationAttempts, IResourceTarget target)
        {
            m_resource = resource;
            m_compliance = compliance;
            m_status = status;
            m_nRemediationAttempts = nRemediationAttempts;
            m_target = target;
        }
	}

	/// <summary>
	/// Same five values as the obsolete class, except that Resource is a TaskTargetDeviceEntry
	/// rather than an IResource.
	/// </summary>
	public class TaskBasedPolicyStatusEntryEx
	{
        protected TaskTargetDeviceEntry m_resource;
        public TaskTargetDeviceEntry Resource
        {
            set { m_resource = value; }
            get { return m_resource; }
        }

        protected PolicyCompliance m_compliance;
        public PolicyCompliance Compliance
        {
            set { m_compliance = value; }
            get { return m_compliance; }
        }

        protected string m_status;
        public string Status
        {
            set
            {
                m_status = value;
            }
            get
            {
                return m_status;
            }
        }

        protected int m_nRemediationAttempts;
        public int RemediationAttempts
        {
            set { m_nRemediationAttempts = value; }
            get { return m_nRemediationAttempts; }
        }

        protected IResourceTarget m_target;
        public IResourceTarget Target
        {
            get
            {
                return m_target;
            }
            set
            {
                m_target = value;
            }
        }
	
		public TaskBasedPolicyStatusEntryEx()
		{			
		}

        /// <summary>
        /// Assigns the fields in the same order and with the same lack of checks as the obsolete
        /// constructor.
        /// </summary>
        public TaskBasedPolicyStatusEntryEx(TaskTargetDeviceEntry resource, PolicyCompliance compliance, string status, int nRemediationAttempts, IResourceTarget target)
        {
            m_resource = resource;
            m_compliance = compliance;
            m_status = status;
            m_nRemediationAttempts = nRemediationAttempts;
            m_target = target;
        }
	}

}
