/*
 * Exports security principals (users and groups) from an LDAP directory as pages of text records
 * and validates domain credentials over LDAP or an IPC$ connection. StartExport hands one of two
 * export methods to TaskManager: ExportDirectoryData enumerates results through DirectorySearcher,
 * while ExportDirectoryData2 binds an LdapConnection and loads every paged result into memory
 * first. Both turn each directory result into a "name[account[SID" string, group these into lists
 * of pageSize entries and enqueue them on a locked queue. Callers drain that queue through
 * GetNextEntriesSet or GetNextSet until they receive "[EXPORTDONE]". After its fetch, the export
 * method blocks on its own event until Finish or Stop sets it, or until the rest of the time
 * budget runs out.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Text;
using System.Threading;

using Brareza.Common;
using Alvovio.Installation.Logging;
using Brareza.Common.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Discovery;
using Brareza.NS.Logging;
using Brareza.NS.TaskManagement;
using Brareza.NS.Utilities;
using Brareza.Profiling.Support;
using Brareza.Profiling.CodeProfiling;

using Brareza.NS.Settings;

namespace Brareza.NS.Security
{
    /// <summary>
    /// Runs as a TaskManager task through ITask, and as a MarshalByRefObject its instances can be
    /// reached by reference across application domain boundaries; the page queue and the done flag
    /// are shared between the exporting thread and the callers that pull pages.
    /// </summary>
    public class SecurityDirectoryLDAPProvider
        : MarshalByRefObject
        , ITask
    {
        /// <summary>
        /// Attribute names requested for every search; the export loops read the same names back
        /// from each result.
        /// </summary>
        private static class SearchProperties
        {
            public const string
                  Name = "name"
                , SamAccountName = "samAccountName"
                , ObjectSid = "objectSid"
                , ADsPath = "ADsPath"
            ;

            /// <summary>
            /// Passed whole to PropertiesToLoad and to the SearchRequest so that results carry only
            /// these four attributes.
            /// </summary>
            public static readonly string[]
                AllProperties = new []{Name, SamAccountName, ObjectSid, ADsPath};
        }

        /// <summary>
        /// This event belongs to one export, so a Finish or Stop releases the wait of that export only.
        /// </summary>
        private readonly ManualResetEvent ShutdownProvidersEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by TaskManager through the ID property and included in the start and end profile
        /// messages of an export.
        /// </summary>
        private string _taskId = string.Empty;
        /// <summary>
        /// Each element is one finished page of records; the producer and GetNextSet both lock this
        /// queue before touching it.
        /// </summary>
        private readonly Queue<List<string>> _pageRecords = new Queue<List<string>>();
        /// <summary>
        /// Set to Running when an export begins and to Completed only by the export's outer catch;
        /// the record loops stop once it reads Stopped.
        /// </summary>
        private AsyncTaskState _state = AsyncTaskState.Stopped;

        /// <summary>
        /// Binds with the service credentials stored for the domain, using Secure authentication;
        /// when no user name is stored, DirectoryEntry falls back to the credentials of the running
        /// process.
        /// </summary>
        internal static DirectoryEntry Open(DomainToDiscoverInfo di, string path)
        {
            string userPassword;
            var userName = di.FetchServiceCerdentials(out userPassword);
            return string.IsNullOrEmpty(userName) ? new DirectoryEntry(path)
                    : new DirectoryEntry(path, userName, userPassword, AuthenticationTypes.Secure);
        }

        internal static DirectoryEntry Open(DomainToDiscoverInfo di)
        {
            return Open(di, "LDAP://" + di.DomainName);
        }

        /// <summary>
        /// Returns true only when a bind to the domain root succeeds and yields a non-empty entry
        /// name; a null or unnamed domain returns false without any network call, and any bind
        /// failure is logged at profile level and also gives false.
        /// </summary>
        internal static bool IsLDAPDomain(DomainToDiscoverInfo di)
        {
            if (null == di || string.IsNullOrEmpty(di.DomainName)) return false;

            try
            {
                using (var de = Open(di))
                {
                    // DirectoryEntry binds lazily, so reading Name is what actually contacts the
                    // server and raises an exception for an unreachable domain or bad credentials.
                    return !string.IsNullOrEmpty(de.Name);
                }
            }
            catch (Exception e)
            {
                if (EventLog.IsProfile) EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Failed to verify LDAP domain: " + di, "SecurityTrusteeManager", e);
            }

            return false;
        }

        /// <summary>
        /// Older export path: streams results through DirectorySearcher, so the stop, shutdown and
        /// time checks run while the server is still returning pages.
        /// </summary>
        public void ExportDirectoryData(RecordData recordData, string domain, string searchString, bool wildCardSearching, int pageSize, TimeSpan timeOut)
        {
            const string SourceName = "LDAPProvider";
            const string ExportName = "ExportDirectoryData";

            using (CodeProfiler prof = CodeProfiler.StartProfiling(SourceName, ExportName))
            {
                // Zero or negative sizes become 1, which makes every accepted record its own page.
                if (pageSize <= 0) pageSize = 1;

                try
                {
                    _state = AsyncTaskState.Running;

                    // The flat domain name is the last prefix tried for an account whose SID
                    // cannot be translated.
                    var machineDomainName = DiscoverMachines.GetDomainFlatName(domain);
                    // Null when this machine is not in a domain; in that case SIDs are not
                    // translated and the raw samAccountName is used.
                    var currentDomainName = GetCurrentDomain();
                    var bSearchByName = true;

                    searchString = searchString.Trim();
                    // An empty string or a lone "*" means "everything of the requested kinds", so
                    // the name clauses are dropped from the filter and wildcard handling is turned
                    // off.
                    if (string.IsNullOrEmpty(searchString) || "*" == searchString)
                    {
                        searchString = string.Empty;
                        wildCardSearching = false;
                        bSearchByName = false;
                    }

                    // Turns a prefix into a wildcard pattern, e.g. "smi" becomes "smi*"; "smi*" is
                    // left as is.
                    if (wildCardSearching && !searchString.EndsWith("*"))
                        searchString += '*';

                    // A zero or negative timeOut means no time limit: no server limit, no early
                    // break, and an untimed wait at the end.
                    var bUseTimeLimit = timeOut > TimeSpan.Zero;
                    var searchStart = DateTime.UtcNow;

                    var di = DomainToDiscoverInfo.Create(domain);
                    string userPassword;
                    var userName = di.FetchServiceCerdentials(out userPassword);
                    // Built after the search string is normalised because the filter embeds it;
                    // see BuildBindingString for the shape.
                    var filter = BuildBindingString(recordData, searchString, bSearchByName);

                    if (null != prof)
                    {
                        CodeProfiler.AttachFunctionParameter(prof, "domain", di.DomainName);
                        CodeProfiler.AttachFunctionParameter(prof, "user", userName);
                        CodeProfiler.AttachFunctionParameter(prof, "data", recordData);
                    }

                    if (EventLog.IsProfile)
                        EventLog.ReportProfile(
                            "[START] Export data: domain=" + di.DomainName + ", user=" + userName + ", search=" + filter +
                            (null != currentDomainName ? ", mydomain=" + currentDomainName : string.Empty) + ", id=" + _taskId, SourceName);

                    using (var fc = new FetchCounter {NoNames = true, ShowELA = true})
                    {
                        using (var de = Open(di))
                        {
                            // The progress log line below is written only when mark reports ready
                            // for the counter's current time, so it does not fire on every result.
                            var mark = new TimeoutCheck(50000000L, false);

                            using (var search = new DirectorySearcher(de, filter))
                            {
                                search.PageSize = pageSize;
                                search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                // The server-side limit complements the client-side elapsed check
                                // in the loop, which compares the same timeOut against the time
                                // since searchStart.
                                if (bUseTimeLimit) search.ServerTimeLimit = timeOut;

                                // Without these, DirectorySearcher would return its default
                                // attribute set and FirstResult could miss samAccountName or
                                // objectSid.
                                search.PropertiesToLoad.AddRange(SearchProperties.AllProperties);

                                // Caps the initial capacity, e.g. pageSize 2000 starts a list of
                                // 500 that grows as needed, while pageSize 20 starts at 20.
                                var records = new List<string>(Math.Min(pageSize, 500));

                                using (var fs_ = search.FindAll())
                                {
                                    try
                                    {
                                        // Enumerating the collection pulls pages from the server
                                        // on demand, so a failure mid-enumeration is caught by the
                                        // outer catch below and the records gathered so far are
                                        // still enqueued.
                                        foreach (SearchResult re in fs_)
                                        {
                                            // Checked before each record so a server shutdown
                                            // stops consumption without waiting for the whole
                                            // result set.
                                            if (_state == AsyncTaskState.Stopped || Server.IsShuttingDown) break;

                                            var name = FirstResult(re, SearchProperties.Name);
                                            fc.NextTotal(1);

                                            if (EventLog.IsProfile && mark.IsReady(true, fc.UtcNowTicks))
                                                EventLog.ReportProfile("Exporting directory data: " + fc + ", current=" + name, SourceName);

                                            // The elapsed time covers the whole export since
                                            // searchStart, not just this record, e.g. timeOut 30 s
                                            // and 31 s elapsed stops here even if the server is
                                            // still sending.
                                            if (bUseTimeLimit)
                                            {
                                                var elapsed = TimeSpan.FromTicks(fc.UtcNowTicks - searchStart.Ticks);
                                                if (elapsed > timeOut) break; // Early exit if we have exceeded the search time
                                            }

                                            try
                                            {
                                                var sam = FirstResult(re, SearchProperties.SamAccountName);
                                                var sidBytes = FirstResult(re, SearchProperties.ObjectSid);

                                                var path = FirstResult(re, SearchProperties.ADsPath);
                                                // Takes the first DC component of the entry's path,
                                                // used only as a fallback prefix when SID
                                                // translation fails.
                                                var dc = GetFirstDc(path.ToString());

                                                // Entries without a name, account name or SID
                                                // produce no record and are not counted as
                                                // applicable.
                                                if (null == name || null == sam || null == sidBytes) continue;

                                                var bytes = (byte[]) sidBytes;
                                                // objectSid arrives as the binary SID; the string
                                                // form (S-1-5-...) becomes the third field of the
                                                // record.
                                                var sid = new System.Security.Principal.SecurityIdentifier(bytes, 0);
                                                var system = sid.ToString();

                                                // Translation runs only on a domain member, where
                                                // the local security authority can map SIDs to
                                                // DOMAIN\account names.
                                                if (null != currentDomainName)
                                                {
                                                    try
                                                    {
                                                        // Replaces the bare samAccountName with the
                                                        // qualified form returned by the translation, e.g.
                                                        // "CORP\jsmith".
                                                        var account = (System.Security.Principal.NTAccount) sid.Translate(typeof (System.Security.Principal.NTAccount));
                                                        sam = account.ToString();
                                                    }
                                                    catch (System.Security.Principal.IdentityNotMappedException)
                                                    {
                                                        // Fallback order for an unmapped SID: first DC label
                                                        // from the path ("DC=corp,DC=local" gives
                                                        // "corp\jsmith"), then the flat domain name; with
                                                        // neither, the entry is skipped.
                                                        if (!string.IsNullOrWhiteSpace(dc)) sam = dc + "\\" + sam;
                                                        else if (!string.IsNullOrWhiteSpace(machineDomainName))
                                                            sam = machineDomainName + "\\" + sam;
                                                        else continue;
                                                    }
                                                }

                                                fc.NextApplicable(1);

                                                // Record format is name, account and SID separated
                                                // by '[', e.g. "John
                                                // Smith[CORP\jsmith[S-1-5-21-...".
                                                var entry = string.Format("{0}[{1}[{2}", name, sam, system);
                                                records.Add(entry);

                                                // A page is handed over only once it holds pageSize
                                                // records; a partial page waits for more records or
                                                // for the end of the loop.
                                                if (records.Count < pageSize) continue;

                                                lock (_pageRecords)
                                                {
                                                    _pageRecords.Enqueue(records);
                                                }

                                                // A fresh list is needed because the enqueued one
                                                // now belongs to the queue and is read by GetNextSet
                                                // on another thread.
                                                records = new List<string>(records.Count);
                                            }
                                            catch (ThreadAbortException) // Due to normal termination
                                            {
                                                // Rethrown explicitly so the catch-all below does
                                                // not log thread termination as an ignorable record
                                                // failure.
                                                throw;
                                            }
                                            catch (Exception e)
                                            {
                                                if (EventLog.IsProfile)
                                                    EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Intermediate failure in LDAPProvider, ignored...", SourceName, e);
                                            }
                                        }
                                    }
                                    catch (Exception ie)
                                    {
                                        // Failures of the enumeration itself are logged at normal
                                        // severity, unlike per-record failures, and do not prevent
                                        // the remaining records from being published.
                                        EventLog.ReportException("Failure in " + SourceName, ie);
                                    }

                                    // The last, partial page is published before the done flag is
                                    // set, so a reader that sees done and an empty queue has
                                    // already received every record.
                                    if (records.Count > 0)
                                    {
                                        lock (_pageRecords)
                                        {
                                            _pageRecords.Enqueue(records);
                                        }
                                    }

                                    // Done flag and percentage are set together under the instance
                                    // lock; GetNextSet reads the flag before dequeuing, which
                                    // keeps the "[EXPORTDONE]" marker from coming ahead of the
                                    // last page.
                                    lock (this)
                                    {
                                        _bDoneFetch = true;
                                        _percentComplete = 100;
                                    }
                                }
                            }
                        }

                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile("[END] Export data: " + fc + ", id=" + _taskId, SourceName);
                        }
                    }

                    // With a time limit, the method waits only for the part of timeOut that
                    // remains; if the search used it all, it returns at once without raising
                    // OnProgress.
                    if (bUseTimeLimit)
                    {
                        var searchTime = DateTime.UtcNow - searchStart;
                        if (searchTime < timeOut)
                        {
                            SetProgress();

                            var waitTimeLeft = timeOut - (DateTime.UtcNow - searchStart);
                            // Wait ends early when Finish or Stop sets the event, e.g. timeOut 60
                            // s and a 20 s search leave at most about 40 s of waiting.
                            ShutdownProvidersEvent.WaitOne(waitTimeLeft, true);
                        }
                    }
                    else
                    {
                        // Without a time limit the method blocks until Finish or Stop sets the
                        // event.
                        SetProgress();
                        ShutdownProvidersEvent.WaitOne();
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Unable to export security data from LDAP provider.", e);

                    // On any failure outside the record loop the export is marked finished so
                    // readers get "[EXPORTDONE]" instead of waiting for pages.
                    lock (this)
                    {
                        _bDoneFetch = true;
                        _percentComplete = 100;
                        _state = AsyncTaskState.Completed;
                    }

                    // Setting the event here means a later Finish call for this task does not
                    // block on it.
                    Stop();
                }
            }
        }

        /// <summary>
        /// Newer export path, selected by default: same normalisation, record format and paging as
        /// ExportDirectoryData, but all results are fetched by PerformPagedSearch before any record
        /// is built, so the stop and time checks only apply while converting.
        /// </summary>
        public void ExportDirectoryData2(RecordData recordData, string domain, string searchString, bool bWildCardSearching, int pageSize, TimeSpan timeOut)
        {
            const string SourceName = "LDAPProvider";
            const string ExportName = "ExportDirectoryData";

            using (CodeProfiler prof = CodeProfiler.StartProfiling(SourceName, ExportName))
            {
                if (pageSize <= 0) pageSize = 1;

                try
                {
                    _state = AsyncTaskState.Running;

                    var machineDomainName = DiscoverMachines.GetDomainFlatName(domain);
                    var currentDomainName = GetCurrentDomain();
                    var bSearchByName = true;

                    searchString = searchString.Trim();
                    if (string.IsNullOrEmpty(searchString) || "*" == searchString)
                    {
                        searchString = string.Empty;
                        bWildCardSearching = false;
                        bSearchByName = false;
                    }

                    if (bWildCardSearching && !searchString.EndsWith("*"))
                        searchString += '*';

                    var bUseTimeLimit = timeOut > TimeSpan.Zero;
                    var searchStart = DateTime.UtcNow;

                    var di = DomainToDiscoverInfo.Create(domain);
                    string userPassword;
                    var userName = di.FetchServiceCerdentials(out userPassword);
                    var filter = BuildBindingString(recordData, searchString, bSearchByName);

                    if (null != prof)
                    {
                        CodeProfiler.AttachFunctionParameter(prof, "domain", di.DomainName);
                        CodeProfiler.AttachFunctionParameter(prof, "user", userName);
                        CodeProfiler.AttachFunctionParameter(prof, "data", recordData);
                    }

                    if (EventLog.IsProfile)
                        EventLog.ReportProfile(
                            "[START] Export data: domain=" + di.DomainName + ", user=" + userName + ", search=" + filter +
                            (null != currentDomainName ? ", mydomain=" + currentDomainName : string.Empty) + ", id=" + _taskId, SourceName);

                    using (var fc = new FetchCounter {NoNames = true, ShowELA = true})
                    {
                        try
                        {
                            var mark = new TimeoutCheck(50000000L, false);

                            // Reads the naming context through rootDSE with the same service
                            // credentials; its failure is rethrown and handled by the catch below,
                            // which marks the fetch done.
                            var baseDN = GetBaseDn(di.DomainName, userName, userPassword);

                            using (var ld = GetLdapConnection(di))
                            {
                                if (EventLog.IsProfile)
                                {
                                    EventLog.ReportProfile("Directory data export started.", SourceName);
                                }

                                var timer = new System.Diagnostics.Stopwatch();
                                timer.Start();
                                // Blocks until every server page has arrived; the pageSize
                                // argument affects only the output pages, not the LDAP page size.
                                var vSearchResults = PerformPagedSearch(ld, baseDN, filter, SearchProperties.AllProperties);
                                timer.Stop();
                                var t = timer.Elapsed;

                                if (EventLog.IsProfile)
                                {
                                    EventLog.ReportProfile("Directory data export finished. Elapsed time: " + t + ", returned records: " + vSearchResults.Count, SourceName);
                                }

                                // Same capacity cap as the older path: at most 500 entries
                                // allocated up front.
                                var records = new List<string>(Math.Min(pageSize, 500));

                                // Iterates an in-memory list, so a break here discards the
                                // remaining fetched entries.
                                foreach (SearchResultEntry re in vSearchResults)
                                {
                                    if (_state == AsyncTaskState.Stopped || Server.IsShuttingDown) break;

                                    var name = FirstResult(re, SearchProperties.Name);
                                    fc.NextTotal(1);

                                    if (EventLog.IsProfile && mark.IsReady(true, fc.UtcNowTicks))
                                        EventLog.ReportProfile("Exporting directory data: " + fc + ", current=" + name, SourceName);

                                    if (bUseTimeLimit)
                                    {
                                        var elapsed = TimeSpan.FromTicks(fc.UtcNowTicks - searchStart.Ticks);
                                        if (elapsed > timeOut) break; // Early exit if we have exceeded the search time
                                    }

                                    try
                                    {
                                        var sam = FirstResult(re, SearchProperties.SamAccountName);
                                        // The SID is read through GetValues(typeof(byte[]))
                                        // because the DirectoryAttribute indexer used by
                                        // FirstResult can return a string rather than the binary
                                        // value.
                                        var sidAttr = re.Attributes[SearchProperties.ObjectSid];
                                        var sidBytes = null != sidAttr && 0 < sidAttr.Count ? sidAttr.GetValues(typeof(byte[]))[0] : null;

                                        var path = FirstResult(re, SearchProperties.ADsPath);
                                        // Stays empty when the entry carries no ADsPath attribute,
                                        // which sends an untranslatable SID straight to the
                                        // flat-domain fallback.
                                        string dc = "";
                                        if (path != null)
                                        {
                                            dc = GetFirstDc(path.ToString());
                                        }

                                        if (null == name || null == sam || null == sidBytes) continue;

                                        var bytes = (byte[])sidBytes;
                                        var sid = new System.Security.Principal.SecurityIdentifier(bytes, 0);
                                        var system = sid.ToString();

                                        if (null != currentDomainName)
                                        {
                                            try
                                            {
                                                var account = (System.Security.Principal.NTAccount)sid.Translate(typeof(System.Security.Principal.NTAccount));
                                                sam = account.ToString();
                                            }
                                            catch (System.Security.Principal.IdentityNotMappedException)
                                            {
                                                if (!string.IsNullOrWhiteSpace(dc)) sam = dc + "\\" + sam;
                                                else if (!string.IsNullOrWhiteSpace(machineDomainName))
                                                    sam = machineDomainName + "\\" + sam;
                                                else continue;
                                            }
                                        }

                                        fc.NextApplicable(1);

                                        var entry = string.Format("{0}[{1}[{2}", name, sam, system);
                                        records.Add(entry);

                                        if (records.Count < pageSize) continue;

                                        lock (_pageRecords)
                                        {
                                            _pageRecords.Enqueue(records);
                                        }

                                        records = new List<string>(records.Count);
                                    }
                                    catch (ThreadAbortException) // Due to normal termination
                                    {
                                        throw;
                                    }
                                    catch (Exception e)
                                    {
                                        if (EventLog.IsProfile)
                                            EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Intermediate failure in LDAPProvider, ignored...", SourceName, e);
                                    }
                                }

                                // As in the older path, the remainder page is enqueued before the
                                // done flag so readers cannot see completion early.
                                if (records.Count > 0)
                                {
                                    lock (_pageRecords)
                                    {
                                        _pageRecords.Enqueue(records);
                                    }
                                }

                                lock (this)
                                {
                                    _bDoneFetch = true;
                                    _percentComplete = 100;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Connection, bind or naming-context failures end the fetch here; the
                            // method still goes on to the wait below, so the task stays open until
                            // Finish, Stop or the timeout.
                            EventLog.ReportException("Failure in " + SourceName, e);

                            lock (this)
                            {
                                _bDoneFetch = true;
                                _percentComplete = 100;
                            }
                        }

                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile("[END] Export data: " + fc + ", id=" + _taskId, SourceName);
                        }

                    }

                    // The same wait logic as the older path; see there for how the remaining time
                    // is computed.
                    if (bUseTimeLimit)
                    {
                        var searchTime = DateTime.UtcNow - searchStart;
                        if (searchTime < timeOut)
                        {
                            SetProgress();

                            var waitTimeLeft = timeOut - (DateTime.UtcNow - searchStart);
                            ShutdownProvidersEvent.WaitOne(waitTimeLeft, true);
                        }
                    }
                    else
                    {
                        SetProgress();
                        ShutdownProvidersEvent.WaitOne();
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Unable to export security data from LDAP provider.", e);

                    lock (this)
                    {
                        _bDoneFetch = true;
                        _percentComplete = 100;
                        _state = AsyncTaskState.Completed;
                    }

                    Stop();
                }
            }            
        }


        /// <summary>
        /// Binds with NTLM using the stored service credentials, LDAP version 3 and no referral
        /// chasing, so only the contacted server answers and referrals are not followed to other
        /// servers.
        /// </summary>
        private LdapConnection GetLdapConnection(DomainToDiscoverInfo di)
		{
		    string password;
		    var userName = di.FetchServiceCerdentials(out password);
		    string domain = "";
            // A stored name like "CORP\svc" is split into domain "CORP" and user "svc"; a name
            // without a backslash keeps an empty domain.
            var parts = userName.Split('\\');

            if (parts.Length > 1)
            {
                domain = parts[0];
                userName = parts[1];
            }
            
		    var conn = new LdapConnection(di.DomainName) {Credential = new System.Net.NetworkCredential(userName, password, domain), AuthType = AuthType.Ntlm};
		    conn.SessionOptions.ProtocolVersion = 3;
		    conn.SessionOptions.ReferralChasing = ReferralChasingOptions.None;

		    // Binding here makes credential or connection failures surface in the caller's try
		    // block instead of at the first search.
		    conn.Bind();
		    return conn;
		}

        /// <summary>
        /// Returns the defaultNamingContext of the domain, e.g. "DC=corp,DC=local", or an empty
        /// string when the attribute has no value; failures are logged and rethrown.
        /// </summary>
        string GetBaseDn(string sDomain, string sUserName, string sPassword)
        {
            string sPath = "LDAP://" + sDomain + "/rootDSE";

            string result;
            try
            {
                using (var de = new DirectoryEntry(sPath, sUserName, sPassword))
                {
                    var value = de.Properties["defaultNamingContext"];
                    // An empty result would make the subsequent search start at the root of the
                    // directory tree.
                    result = value != null && value.Count > 0 ? value[0].ToString() : string.Empty;
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Unable to retrieve defaultNamingContext for: " + sPath, e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Collects every entry matching the filter under baseDn by repeating the same request with
        /// the paging cookie until the server returns an empty cookie; any failure is logged and
        /// the entries received so far are returned.
        /// </summary>
        private List<SearchResultEntry> PerformPagedSearch(LdapConnection connection, string sBaseDn, string sSearchFilter, string[] arAttrs)
        {
            var allSearchResults = new List<SearchResultEntry>();

            try
            {
                var searchRequest = new SearchRequest(sBaseDn, sSearchFilter, System.DirectoryServices.Protocols.SearchScope.Subtree, arAttrs);
                // Requests 1000 entries per server page, independent of the caller's page size.
                var pageResultRequestControl = new PageResultRequestControl(1000);
                searchRequest.Controls.Add(pageResultRequestControl);

                do
                {
                    // Each page request may take up to 300 seconds; a timeout throws and ends the
                    // loop with the partial list.
                    var searchResponse = connection.SendRequest(searchRequest, TimeSpan.FromSeconds(300)) as SearchResponse;
                    PageResultResponseControl searchResultControl;

                    foreach (var control in searchResponse.Controls)
                    {
                        searchResultControl = control as PageResultResponseControl;
                        if (searchResultControl != null)
                        {
                            // Copying the cookie into the reused request control is what asks the
                            // server for the next page on the following iteration.
                            pageResultRequestControl.Cookie = searchResultControl.Cookie;
                            break;
                        }
                    }

                    // Entries of the current page are appended after the cookie is taken, so the
                    // list grows page by page in server order.
                    foreach (var searchResult in searchResponse.Entries)
                    {
                        allSearchResults.Add((SearchResultEntry)searchResult);
                    }
                }
                while (pageResultRequestControl.Cookie.Length != 0);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failure in LDAPProvider", ex);
            }

            return allSearchResults;
        }        
		
        /// <summary>
        /// Returns the first value of a DirectorySearcher result property, or null when the result
        /// is null or the property is missing or empty.
        /// </summary>
        private static object FirstResult(SearchResult re, string name)
        {
            var rpvc = null == re ? null : re.Properties[name];
            return null != rpvc && 0 < rpvc.Count ? rpvc[0] : null;
        }

        /// <summary>
        /// Same as the overload above for SearchResultEntry attributes; the returned value may be a
        /// string or a byte array depending on the attribute.
        /// </summary>
        private static object FirstResult(SearchResultEntry re, string name)
        {
            var da = null == re ? null : re.Attributes[name];
            return null != da && 0 < da.Count ? da[0] : null;
        }

        /// <summary>
        /// Returns the value of the first DC component, matched case-insensitively, e.g.
        /// "CN=Bob,OU=Staff,DC=corp,DC=local" gives "corp"; a path without "DC=" or a blank path
        /// gives an empty string.
        /// </summary>
        private static string GetFirstDc(string sADsPath)
        {
            var dc = "";
            if (!string.IsNullOrWhiteSpace(sADsPath))
            {
                var dcStart = sADsPath.IndexOf("DC=", StringComparison.InvariantCultureIgnoreCase);
                if (dcStart >= 0)
                {
                    var dcEnd = sADsPath.IndexOf(',', dcStart);
                    // When no comma follows, the rest of the string is taken, e.g. "dc=corp" gives
                    // "corp".
                    dc = dcEnd > 0 ? sADsPath.Substring(dcStart + 3, dcEnd - dcStart - 3) : sADsPath.Substring(dcStart + 3);
                }
            }
            return dc;
        }

        /// <summary>
        /// Returns this computer's domain name, or null when the lookup throws (for example when
        /// the machine is not joined to a domain) or yields no name.
        /// </summary>
        private static string GetCurrentDomain()
        {
            try
            {
                using (var d = Domain.GetComputerDomain())
                {
                    if (null != d && !string.IsNullOrEmpty(d.Name)) return d.Name;
                }
            }
            catch
            {
            }

            // Callers use null to mean "not a domain member" and then skip SID translation.
            return null;
        }

        /// <summary>
        /// Escapes backslash, parentheses and NUL as \5c, \28, \29 and \00 for use inside an LDAP
        /// filter, e.g. "a(b)" becomes "a\28b\29"; '*' is left alone so wildcard patterns still
        /// work, and null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            var sb = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Builds the search filter from the RecordData flags: a group clause, a user clause, or
        /// both wrapped in an OR; with neither flag set it returns an empty string.
        /// </summary>
        private static string BuildBindingString(RecordData recordData, string searchString, bool bSearchByName)
        {
            var bGroup = false;
            var bUser = false;
            var sb = new StringBuilder(512);

            searchString = EscapeFilterValue(searchString);

            // When searching by name, a group matches if samAccountName, displayName or cn equals
            // the (possibly wildcarded) search string.
            if (RecordData.Groups == (recordData & RecordData.Groups))
            {
                var group = bSearchByName
                    ? string.Format("(& (objectCategory=group)(| (samAccountName={0})(displayName={0})(cn={0}) ) )", searchString)
                    : "(&(objectCategory=group))";
                sb.Append(group);
                bGroup = true;
            }

            if (RecordData.Users == (recordData & RecordData.Users))
            {
                var user = bSearchByName
                    ? string.Format("(& (objectCategory=person)(objectClass=user)(| (samAccountName={0})(givenName={0})(sn={0})(displayName={0}) ) )", searchString)
                    : "(&(objectCategory=person)(objectClass=user))";
                sb.Append(user);
                bUser = true;
            }

            var searchFilter = sb.ToString();
            // Both clauses are joined under OR, e.g.
            // "(|(&(objectCategory=group))(&(objectCategory=person)(objectClass=user)))" for an
            // unfiltered export of both kinds.
            if (bGroup && bUser) searchFilter = string.Format("(|{0})", searchFilter);

            return searchFilter;
        }

        /// <summary>
        /// Releases the wait of the export registered under taskId, if that task is an instance of
        /// this class, and then asks TaskManager to stop the task.
        /// </summary>
        public static void Finish(string taskId)
        {
            var sdp = TaskManager.GetTaskObject(taskId) as SecurityDirectoryLDAPProvider;
            if (sdp != null) sdp.ShutdownProvidersEvent.Set();
            // Called even when no matching instance was found, so the task is still stopped
            // through TaskManager.
            TaskManager.Stop(taskId);
        }

        /// <summary>
        /// Returns an empty string when no task exists for taskId or it is of another type;
        /// otherwise the result of GetNextSet, which can be a page, null or "[EXPORTDONE]".
        /// </summary>
        public static string GetNextEntriesSet(string taskId)
        {
            var set = string.Empty;

            var task = TaskManager.GetTaskObject(taskId);
            if (null != task) try {
                var inst = (SecurityDirectoryLDAPProvider) task;
                set = inst.GetNextSet();
            } catch (InvalidCastException) {}

            return set;
        }

        /// <summary>
        /// Returns the next queued page joined with ',' through StringOps.Glue, null when no page
        /// is ready yet, or "[EXPORTDONE]" once the fetch is finished and the queue is empty.
        /// </summary>
        public string GetNextSet()
        {
            var doneFetch = false;
            List<string> set = null;

            try
            {
                // The done flag is read before dequeuing; since producers enqueue their last page
                // before setting it, an empty queue after a true flag really means nothing is
                // left.
                doneFetch = _bDoneFetch;
                lock (_pageRecords)
                {
                    set = _pageRecords.Count > 0 ? _pageRecords.Dequeue() : null;
                }
            }
            catch (InvalidOperationException) { }

            // Reaching the end marker requires both conditions, so pages still queued after
            // completion are delivered first.
            if (doneFetch && null == set) return "[EXPORTDONE]";
            // Null tells the caller to poll again later; the fetch is still running.
            if (null == set) return null;

            return StringOps.Glue(set, ',');
        }

        /// <summary>
        /// Starts the export as a TaskManager task named "LDAPExport", choosing the method by name;
        /// any failure to start is only logged, so the caller learns of it when no pages arrive.
        /// </summary>
        public static void StartExport(string taskId, RecordData recordData, string domain, string searchString, bool wildCardSearching, int pageSize, TimeSpan timeOut)
        {
            try
            {
                // A true registry value picks the DirectorySearcher path; missing or false selects
                // ExportDirectoryData2.
                var bUseOldExport = RegistrySupport.GetValueIntBool(@"Software\Brareza\eXpress\Notification Server", "UseOldLDAPExport", false, RegistrySupport.DefaultRoot);
                var exportName = bUseOldExport ? "ExportDirectoryData" : "ExportDirectoryData2";                

                // Order and types must match the parameter list of both export methods, since only
                // the method name differs.
                object[] parameters = {recordData, domain, searchString, wildCardSearching, pageSize, timeOut};
                TaskManager.Start(taskId, "LDAPExport", typeof(SecurityDirectoryLDAPProvider).Assembly.FullName, typeof(SecurityDirectoryLDAPProvider).FullName
                    , exportName, parameters);
            }
            catch (Exception e)
            {
                EventLog.ReportException("Unable to begin ldap provider export of trustee data.", e);
            }
        }

        #region ITask Implementation
        /// <summary>
        /// TaskManager sets this identifier; it is not used to look tasks up here, only in log
        /// messages.
        /// </summary>
        public string ID
        {
            get
            {
                return _taskId;
            }
            set
            {
                _taskId = value;
            }
        }

        /// <summary>
        /// False because queued pages and the done flag live in this instance and are not rebuilt
        /// on restart.
        /// </summary>
        public bool IsRestartable { get { return false; } }

        public event TaskProgressEventHandler OnProgress;

        /// <summary>
        /// Reports the current completion value with zero and an empty message; it is raised once
        /// per export, just before the final wait.
        /// </summary>
        private void SetProgress()
        {
            if (null != OnProgress)
                OnProgress(_percentComplete, 0, "");
        }

        public bool IsStoppable { get { return true; } }

        /// <summary>
        /// Only releases the wait on its own event. The state field is not changed here.
        /// </summary>
        public void Stop()
        {
            ShutdownProvidersEvent.Set();
        }

        /// <summary>
        /// Only ever set to 100 here, so subscribers see either 0 or completion.
        /// </summary>
        private byte _percentComplete;
        /// <summary>
        /// Written under lock(this) by the exporters and read by GetNextSet without that lock.
        /// </summary>
        private bool _bDoneFetch;
        #endregion

        /// <summary>
        /// Tries LDAP and then RPC as requested and returns true on the first success; with ldap
        /// false and rpc false it returns true without any check.
        /// </summary>
        internal static bool ValidateCredentials(string domain, string user, string password, bool ldap, bool rpc)
        {
            if (NetworkDiscoveryActivitySettings.Medium)
                EventLog.ReportProfile("Validating credentials: " + "domain=" + domain + ", " + "user=" + user +
                    (ldap ? ", " + "(ldap)": null) + (rpc ? ", " + "(rpc)": null),
                    "DomainCredentials");

            // An empty user means the service's own credentials: shown as "(app)" in logs and used
            // through impersonation for the RPC attempt.
            var bUser = !string.IsNullOrEmpty(user);

            if (ldap)
            {
                if (NetworkDiscoveryActivitySettings.High) 
                    EventLog.ReportProfile("(" + "LDAP" + ") " + "Trying credentials: " + "domain=" + domain + ", " +
                        "user=" + (bUser ? user : "(" + "app" + ")"), "DomainCredentials");

                // Builds a temporary domain descriptor carrying the given credentials so Open
                // binds with them instead of the stored ones.
                var di = new DomainToDiscoverInfo(domain, true, user, password);
                try
                {
                    using (var de = Open(di))
                    {
                        if (!string.IsNullOrEmpty(de.Name))
                        {
                            if (NetworkDiscoveryActivitySettings.Medium)
                                EventLog.ReportProfile("Credentials validated successfully" + " by " + "LDAP" + ": " +
                                    "domain=" + domain + ", " + "user=" + user, "DomainCredentials");

                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (EventLog.IsProfile)
                        EventLog.ReportException(EventLog.SEVERITY_PROFILE,
                            "Failed to try domain as " + "LDAP" + ": " + domain + " (user:" + user + ")", e);
                }
            }

            // Reached only when LDAP was skipped or failed; without RPC the result is false if
            // LDAP was tried and true if neither method was requested.
            if (!rpc) return !ldap; // rpc - last try, so return the result

            var serverName = string.Empty;
            var bHasConnection = false;

            try
            {
                try
                {
                    if (NetworkDiscoveryActivitySettings.High) 
                        EventLog.ReportProfile("(" + "RPC" + ") " + "Trying credentials: " + "domain=" + domain + ", " +
                            "user=" + (bUser ? user : "(" + "app" + ")"), "DomainCredentials");

                    // Impersonates the service account only when no user was given; with a user,
                    // using(null) runs the block without impersonation.
                    using (bUser ? null : Impersonate.ImpersonateAsSvc())
                    {
                        serverName = DiscoverMachines.GetDCComputerName(domain, user, password);
                        if (string.IsNullOrEmpty(serverName))
                            throw new InvalidOperationException("Unable to resolve domain controller: " + domain);

                        // Targets the IPC$ share of the resolved controller, e.g. "DC01\IPC$", to
                        // test the credentials with a session connection.
                        serverName += @"\" + "IPC$";

                        bHasConnection = DiscoverMachines.ConnectToIpc(serverName, user, password, false);
                    }

                    if (NetworkDiscoveryActivitySettings.Medium)
                        EventLog.ReportProfile("Credentials " + (bHasConnection ? "validated successfully" : "validation failed") +
                            " by IPC" + ": " + "server=" + serverName + (bUser ? ", " + "user=" + user : null), "DomainCredentials");
                    
                    // The finally block runs after this value is taken, so a successful connection
                    // is removed before the caller sees true.
                    return bHasConnection;
                }
                catch (ThreadAbortException) // Due to normal termination
                {
                    throw;
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Failed to connect to " + StringOps.Choose(serverName, domain)
                            + " using user " + "[" + user + "]", e);
                }
            }
            finally
            {
                // Disconnects only a connection this call made; a failed disconnect is logged and
                // does not change the result.
                if (bHasConnection && !string.IsNullOrEmpty(serverName)) 
                    try
                    {
                        Network.RemoveConnection(serverName);
                    }
                    catch (Exception e)
                    {
                        EventLog.ReportException("Failed to disconnect from " + serverName, e);
                    }
            }

            // Reached after an RPC failure that was logged above.
            return false;
        }
    }
}
