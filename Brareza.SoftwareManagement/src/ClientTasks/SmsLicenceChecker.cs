using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.Resource.StandardResources;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.ClientTasks
{
    /// <summary>
    /// Licensing policy for Software Management Solution.
    /// This class is needed to decouple Software Management Solution from Licensing, but at the same time
    /// register the License usage requests from Software Management Solution into the shared License database.
    /// </summary>
    /// <remarks>The method retrieved via the static method should be called in order to properly
    /// determine which target is compatible with the license check.</remarks>
    internal abstract class SmsLicenseChecker
    {
        /// <summary>
        /// Does the license check for the desired targets computer.
        /// </summary>
        public virtual void RunCheck()
        {
            // Sets used: O are the original targets, P the eligible set, N the local items of P,
            // and U the computers already holding a license. For example, O = A..E and P = A..D
            // gives not-allowed = E. If N = A..C, U = A, and C is not a managed computer, the
            // result is A (kept), D (non-local) and C (unmanaged). B then requests a license.
            ICollection<Guid> potentialSet = PotentiallyEligibleSet;
            IList<Guid> inUse = SmsLicensingPolicy.InUseLicenses();
            // Targets that drop out of the eligible set are reported separately and never reach
            // the result list.
            _licensingNotAllowed = OriginalTargetComputers.Except(potentialSet).ToList();
            // Take the license in usage and the licence compatible set.
            IList<Guid> notManaged = ItemHelper.FilterOutNonLocalItemGuids(potentialSet).Distinct().ToList();
            // Managed computers which do not consume a license yet.
            ICollection<Guid> licensed = ComputerResource.GetManagedComputerResources( notManaged.Except(inUse)).ToList();
            
            // Machines already consuming a license are kept.
            _resultTargetComputers.AddRange(notManaged.Intersect(inUse));
            // Machine targeted which are not local items
            _resultTargetComputers.AddRange(potentialSet.Except(notManaged));
            // Machines which are not managed computers do not request a license
            IEnumerable<Guid> agentManaged = notManaged.Except(ComputerResource.GetManagedComputerResources(notManaged));
            // The result order is kept, then non-local, then unmanaged, then newly licensed.
            // Callers should not assume the original order.
            _resultTargetComputers.AddRange(agentManaged);
            // This runs last, so NewlyLicensed is complete only after RunCheck returns.
            RequestLicense(licensed);
        }

        private void RequestLicense(IEnumerable<Guid> toRequest)
        {
            foreach (System.Guid compGuid in toRequest)
            {
                Exception ex;
                // On failure the out exception is the caught one, never null.
                if (RequestLicense(compGuid, out ex))
                {
                    _resultTargetComputers.Add(compGuid);
                    NewlyLicensed.Add(compGuid);
                }
                else if (ex.GetType() == TypeLicenseExceededException)
                {
                    // These lists are created lazily, so LicenseRequestFailsByLimit and
                    // LicenseRequestUnknownFails stay null when nothing failed that way.
                    if (_licenseRequestFailsByLimit == null)
                    {
                        _licenseRequestFailsByLimit = new List<Guid>(4);
                    }
                    _licenseRequestFailsByLimit.Add(compGuid);
                }
                else
                {
                    if (_licenseRequestUnknownFails == null)
                    {
                        _licenseRequestUnknownFails = new Dictionary<Guid, Exception>(4);
                    }
                    // Dictionary.Add throws on a repeated key, so toRequest must not contain
                    // duplicates. Here it comes from a distinct list.
                    _licenseRequestUnknownFails.Add(compGuid, ex);
                }
            }
        }

        /// <summary>
        /// The license-eligible subset of set of guid to ponderate relevance of targeting
        /// via license requirement 
        /// </summary>
        protected abstract ICollection<Guid> PotentiallyEligibleSet
        {
            get;
        }

        public IList<Guid> NewlyLicensed { get; private set; }

        /// <summary>
        /// Create a checker instance adpated to the company license wish 
        /// regarding Software Management Agent less machine delivery
        /// </summary>
        /// <param name="targetComputers"></param>
        /// <param name="allowUnlicencedManagedMachines">sms client license policy wish</param>
        /// <param name="context">portal, client license, ...</param>
        /// <param name="jobGuid"></param>
        /// <returns>An license check instance handled by the rules set</returns>
        public static SmsLicenseChecker GetLicenceChecker(ICollection<Guid> targetComputers, bool allowUnlicencedManagedMachines, string context, Guid jobGuid)
        {
            // In any case SMS client license must be available
            if (allowUnlicencedManagedMachines)
            {
                // The bypass class generated some extra job registration
                return new BypassLicenseChecker(targetComputers)
                {
                    JobGuid = jobGuid,
                    Context = context
                };
            }
            else
            {
                return new ObeyLicenseChecker(targetComputers)
                {
                    JobGuid = jobGuid,
                    Context = context
                };
            }
        }

        public string Context
        {
            get; 
            set;
        }

        public Guid JobGuid
        {
            get; 
            set;
        }

        /// <summary>
        /// This is a copy of the caller's collection, so later changes to the caller's collection
        /// do not affect the check.
        /// </summary>
        protected internal IList<Guid> OriginalTargetComputers = null;

        /// <summary>
        /// Don't forget to run the license check to flatten the original targetted target.
        /// </summary>
        internal List<Guid> ResultTargetComputers
        {
            // This is empty until RunCheck has run.
            get { return _resultTargetComputers; }
        } 

        private readonly List<Guid> _resultTargetComputers;

        internal List<Guid> LicensingNotAllowed
        {
            get
            {
                return _licensingNotAllowed;
            }
        }

        internal List<Guid> LicenseRequestFailsByLimit
        {
            get { return _licenseRequestFailsByLimit; }
        }

        internal Dictionary<Guid, Exception> LicenseRequestUnknownFails
        {
            get { return _licenseRequestUnknownFails; }
        }

        /// <summary>
        /// Protected constructor may be the first layer of the onion model of the context of responsibility.
        /// </summary>
        /// <param name="targetComputers"></param>
        protected SmsLicenseChecker(ICollection<Guid> targetComputers)
        {
            // The license status is checked first. Construction throws when the policy is missing,
            // expired or invalid, so no checker exists without a usable license.
            EnsureSmsLicense();
            OriginalTargetComputers = new List<Guid>(targetComputers);
            _resultTargetComputers = new List<Guid>();
            _licensingNotAllowed = new List<Guid>();
            NewlyLicensed = new List<Guid>();
        }

        private void EnsureSmsLicense()
        {
            if (SmsLicensingPolicy == null)
            {
                throw new BrireRenException("Unable to retrieve Software Management Solution licensing Policy");
            }
            if ((SmsLicensingPolicy.Status == LicensePolicyStatus.Expired) ||
                (SmsLicensingPolicy.Status == LicensePolicyStatus.Invalid))
            {
                throw new BrireRenException("Software Management Solution license is expired or invalid");
            }
        }

        /// <summary>
        /// The licensing policy instance of the SMS and Client License Product guid
        /// </summary>
        /// <see cref="Guids.ProductSoftwareManagementSolution"/>
        private ILicensingPolicy SmsLicensingPolicy
        {
            get
            {
                if (_lp == null)
                {
                    // The same product GUID is passed for both arguments. The policy is fetched
                    // once per checker instance and then cached.
                    _lp = LicensingPolicy.GetInstance(Guids.ProductSoftwareManagementSolution, Guids.ProductSoftwareManagementSolution);
                }
                return _lp;
            }
        }

        /// <summary>
        /// Request license effectively
        /// </summary>
        /// <param name="compGuid"></param>
        /// <param name="exception"></param>
        /// <returns>true if succeeded request of the license</returns>
        protected internal bool RequestLicense(Guid compGuid, out Exception exception)
        {
            // Every exception from the request is caught and returned instead of thrown, so one
            // failing computer does not stop the rest.
            exception = null;
            try
            {
                SmsLicensingPolicy.RequestLicense(compGuid);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            return false;
        }

        private List<Guid> _licensingNotAllowed = null;
        private List<Guid> _licenseRequestFailsByLimit = null;
        private Dictionary<Guid, Exception> _licenseRequestUnknownFails = null;
        private ILicensingPolicy _lp;

        private static readonly Type TypeLicenseExceededException = typeof(LicenseExceededException);
    }

    /// <summary>
    /// Works for explicit bypass condition : job target literally bypass the license server
    /// </summary>
    internal class BypassLicenseChecker : SmsLicenseChecker
    {
        public BypassLicenseChecker(ICollection<Guid> targetComputers)
            : base(targetComputers) { }

        /// <summary>
        /// The requst license call won't really happen, but this is to be used as a license to flatten the guid of the potential computer
        /// </summary>
        protected override ICollection<Guid> PotentiallyEligibleSet
        {
            // Every original target counts as eligible, so nothing lands in LicensingNotAllowed in
            // this mode.
            get { return OriginalTargetComputers; }
        }

        /// <summary>
        /// Overriden to save the newly licensed jobs when totally agent less.
        /// </summary>
        public override void RunCheck()
        {
            base.RunCheck();
            MonitorNewlyLicensedManagedComputers();
        }

        /// <summary>
        /// Record the Job registration for the bypass mode where we do not expect the arget computer to report installation status.
        /// </summary>
        private void MonitorNewlyLicensedManagedComputers()
        {
            // Nothing is registered when no computer was newly licensed or when no job GUID was
            // supplied.
            if (NewlyLicensed.Count > 0 && JobGuid != Guid.Empty)
            {
                QuickDeliveryLicenseManager.RegisterQdLicense(NewlyLicensed, JobGuid);
            }
        }

    }

    /// <summary>
    /// The license is then to be assigned at each agent client, and not managed the agently less : true by default.
    /// </summary>
    internal class ObeyLicenseChecker : SmsLicenseChecker
    {
        public ObeyLicenseChecker(ICollection<Guid> targetComputers)
            : base(targetComputers) { }

        /// <summary>
        /// The target set that consume or may consume license. Machines which have been rebuild by the imaging
        /// may have a new ResourceGuid while thir aged counter part should not be counted machine should be matched by its ResourceAgentGuid.
        /// </summary>
        protected override ICollection<Guid> PotentiallyEligibleSet
        {
            // This queries the database on every read. RunCheck reads it once and keeps the
            // result.
            get { return DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.spSWMgmtGetSMSAgentResourcesFiltered(OriginalTargetComputers); }
        }
    }

    /// <summary>
    /// The service that manages license for the computers that are targets (sent Software, requests, 
    /// whatever which is supposed to report back installation status).
    /// </summary>
    internal static class QuickDeliveryLicenseManager
    {
        /// <summary>
        /// This table acts as an exlusion list for the "Purge license" code. The purge license code will 
        /// ignore any computers that appear in this table against the job. The job guid comes from
        /// the following sources:
        /// a) the QD job running
        /// b) Manual acceptance of the Software targetted.
        /// </summary>
        /// <param name="computers">The computers that have been newly licensed</param>
        /// <param name="jobGuid"></param>
        public static void RegisterQdLicense(ICollection<Guid> computers, Guid jobGuid)
        {
            // The LEFT JOIN skips computers already registered under any job, so the first
            // registering job keeps the row.
            string sql = @"INSERT INTO SmfQuickDeliveryLicensing ( ComputerGuid, JobGuid, RegistrationTime)
			SELECT  comps.ui, @JobGuid, GETDATE()
			from dbo.fnListToGuidTableDal2(@guids) comps
			LEFT JOIN SmfQuickDeliveryLicensing lic ON comps.ui = lic.ComputerGuid
			WHERE lic.ComputerGuid IS NULL";
            // The GUIDs are joined with commas into one parameter that the table function splits
            // apart.
            DatabaseAbilities.ExecuteNonQuery(CommandType.Text, sql,
                "@guids", Brareza.Diagnostics.Utility.GuidOps.Glue(computers, ','),
                "@JobGuid", jobGuid);
        }

        /// <summary>
        /// Maintenance task removing the registrations of jobs which are no longer running.
        /// </summary>
        public static void CleanupQdLicense()
        {
            // First lets get job guids that are running
            Brareza.Common.GuidCollection jobsGuids = DatabaseAbilities.ExecuteGuidCollection(@"select distinct JobGuid from SmfQuickDeliveryLicensing", 10);
            // Only jobs with no running task instance are collected. A job that no longer exists
            // counts as stopped too.
            List<Guid> stoppedJobs = new List<Guid>();
            foreach (Guid jobGuid in jobsGuids)
            {
                if (!IsJobRunning(jobGuid))
                {
                    stoppedJobs.Add(jobGuid);
                }
            }
            // Returning early avoids building a delete with an empty IN list.
            if (stoppedJobs.Count == 0)
            {
                return;
            }
            string sql = string.Format(
                "delete from SmfQuickDeliveryLicensing where JobGuid in ({0})", Brareza.Diagnostics.Utility.GuidOps.GlueSingleQuoted(stoppedJobs, ','));
            DatabaseAbilities.ExecuteNonQuery(sql, CommandType.Text);
        }

        /// <summary>
        /// Determine whether the jobGuid has been stopped as the result of some cancel/delete
        /// </summary>
        /// <param name="jobGuid">The job to be found</param>
        /// <returns>true if running (and leave the resources as is), false is ready to be deleted.</returns>
        private static bool IsJobRunning(Guid jobGuid)
        {
            // Find whether the job exists and whether the job is running
            System.Data.DataTable jobData = TaskManagement.Data.TaskStatusData.GetRawTaskInstanceDataLite(
                null, // BrarezaGuid organizationGuid,
                new TaskManagement.Common.NSItemGuid(jobGuid), // NSItemGuid jobGuid,
                null, // TaskInstanceGuid taskInstanceGuid
                null, // JobNodeGuid jobNodeGuid,
                Brareza.TaskManagement.Common.TaskInstanceStatus.Running, // object overrideStatus,
                false); // bool returnManuallyClearedTaskStatuses
            // and if there are no rows that are running
            // then we need to ignore these jobs.
            return jobData.Rows.Count > 0;
        }
    }
}
