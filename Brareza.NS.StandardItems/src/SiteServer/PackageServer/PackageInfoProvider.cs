#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.Profiling.CodeProfiling;
using Brareza.Resource.StandardResources;
using Microsoft.Win32;
using Server = Brareza.NS.Server;

#endregion

namespace Brareza.NS.StandardItems.SiteServer.PackageServer
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// This class determines what codebases the specified resource should download packages from.
	/// </summary>
	public static class PackageInfoProvider
	{
		internal enum PackageRequestType
		{
			Unknown = 0,
			SoftwareDelivery,
			PackageServer
		}

		// Used to track all inflight requests for package info
		private static int packageInfoRequests = 0;

		private static PackageRequestTracker packageRedirects = new PackageRequestTracker();

		private class PackageRequestTracker
		{
			private Dictionary<Guid, DateTime> requestedPackageTimes = new Dictionary<Guid, DateTime>();
			private Dictionary<Guid, Guid> packageRequestors = new Dictionary<Guid, Guid>();

			public PackageRequestTracker()
			{
			}

			public bool RequestAllowed(Guid packageGuid, Guid packageServerId, out Guid currentRequestor)
			{
				currentRequestor = Guid.Empty;
				if (CheckTimeout(packageGuid)) return true;

				currentRequestor = packageRequestors[packageGuid];
				if (currentRequestor == packageServerId)
				{
					//Unblock this requestor - it's just cycling for more info.
					//Blocking this would only prevent the requestor from downloading
					//another package untill the timeout exprires.
					//Resetting the time would prevent another requestor from making
					//a request.  In both cases there will be a wast of PackageServer resources.
					//Unblocking allows the ps to process files and get on with it
					return true;
				}

				return false;
			}

			/// <summary>
			/// Indicates whether or not the request timed out
			/// </summary>
			/// <param name="packageGuid">The packageGuid we're checking the timeout on</param>
			/// <returns>True if the request has timed out, false otherwise</returns>
			private bool CheckTimeout(Guid packageGuid)
			{
				//If the item isn't in here it's the first request
				if (!requestedPackageTimes.ContainsKey(packageGuid))
				{
					return true;
				}

				int timeOutSeconds = 600;
				DateTime packageTime= requestedPackageTimes[packageGuid];
				object maxTimeoutString = Core.Settings["PackageRequestBlockoutSeconds"];
				if (maxTimeoutString != null) 
				{
					timeOutSeconds = int.Parse(maxTimeoutString.ToString());
				}
				
				if ((DateTime.UtcNow-packageTime).TotalSeconds > timeOutSeconds) 
				{
					return true;
				}

				return false;
			}
		
			public void TrackRequest(Guid packageId, Guid packageServerId)
			{
				Guid currentPackageServerID;
				if (packageRequestors.TryGetValue(packageId, out currentPackageServerID))
				{
					if (currentPackageServerID == packageServerId)
					//Already being tracked, ignore
						return;
				}
				packageRequestors[packageId] = packageServerId;
				requestedPackageTimes[packageId] = DateTime.UtcNow;
			}
		}

		private static readonly Guid ErrorMessageBaseNameGuid = new Guid("{3B85C18B-0DA1-498b-A79D-9214C6E61F67}");     //Package Info Provider Guid

		#region Private Strings to hold earlier error message

		//Strings to hold the error messages if this is already redirected.
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS = string.Empty;
		private static string m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET = string.Empty;
		#endregion

		/// <summary>
		/// Gets the codebase information to download the specified packages for the requesting resource.
		/// </summary>
		/// <param name="requestXml">The XML describing the details of the request.</param>
		/// <returns>The XML describing the specified packages and how to download them.</returns>
		public static string GetPackageInfo(string requestXml)
		{
            bool responseRedirect = false;

            return PackageInfoProvider.GetPackageInfo(requestXml, out responseRedirect);

		}

        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource.
        /// </summary>
        /// <param name="requestXml">The XML describing the details of the request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        public static string GetPackageInfo(string requestXml, out bool responseRedirect)
        {
            bool foundCodebases = false;

            return PackageInfoProvider.GetPackageInfo(requestXml, out responseRedirect, out foundCodebases);
        }

        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource.
        /// </summary>
        /// <param name="requestXml">The XML describing the details of the request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        public static string GetPackageInfo(string requestXml, out bool responseRedirect, out bool foundCodebases)
		{
            return PackageInfoProvider.GetPackageInfo(requestXml, false, out responseRedirect, out foundCodebases);
		}

        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource.
        /// </summary>
        /// <param name="requestXml">The XML describing the details of the request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        public static string GetPackageInfo(string requestXml, bool alreadyRedirected, out bool responseRedirect, out bool foundCodebases)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfo", "GetPackageInfo"))
            {
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "Request", requestXml);
                    CodeProfiler.AttachFunctionParameter(profiler, "Already Redirected", alreadyRedirected);
                }
                return GetPackageInfoImpl(requestXml, alreadyRedirected, out responseRedirect, out foundCodebases);
            }
        }
        
        private static string GetPackageInfoImpl(string requestXml, bool alreadyRedirected, out bool responseRedirect, out bool foundCodebases)
        {
            string statusText = string.Empty;
            int statusCode = 0;
            string errorText = string.Empty;
            int errorCode = 0;
            int requestRefcount = 0;
            DateTime startTime = DateTime.UtcNow;
            string packageInfo = string.Empty;
            Guid resource = Guid.Empty;
            responseRedirect = false;
            foundCodebases = false;

            try
            {
                using (DatabaseContext ctx = DatabaseContext.GetContext())
                {
                    PackageRequestType type;
                    string version;
                    ISet<Guid> packages;
                    ISet<IPAddress> addresses;
                    int totalDownloadTime;

                    //
                    // Parse the request and validate it
                    //
                    version = "1";
                    totalDownloadTime = 0;
                    PackageInfoProvider.ParsePackageInfoRequest(requestXml, out resource, out type, out version, out packages, out addresses, out totalDownloadTime);

                    if (Server.IsPaused)
                    {
                        EventLog.ReportVerbose("The server is currently paused and will not process any package info requests");
                        throw new NSComException("The server is currently paused and will not process any package info requests", ErrorCode.NFYSVR_E_NOT_READY);
                    }

                    int maxRequests = Core.MaxConcurrentPackageInfoRequests;
                    maxRequests = maxRequests < 1 ? 1 : maxRequests;
                    maxRequests = maxRequests > 1000 ? 1000 : maxRequests;

                    requestRefcount = Interlocked.Increment(ref PackageInfoProvider.packageInfoRequests);

                    if (requestRefcount > maxRequests)
                    {
                        EventLog.ReportVerbose(string.Format("The maximum number of package info requests has been reached. Tune the core setting \"MaxConcurrentPackageInfoRequests\" for optimal performance. (Max: {0})", requestRefcount - 1));
                        throw new NSComException("The maximum number of package info requests has been reached", ErrorCode.NFYSVR_E_BUSY);
                    }

                    // Make sure the XML has at least one package.
                    if (packages.IsNullOrEmpty())
                    {                        
                        EventLog.ReportError(String.Format("The package info request XML does not contain any valid packages (Request: {0})", requestXml));
                        throw new NSComException("The package info request XML does not contain any valid packages", ErrorCode.NFYSVR_E_INVALIDARG);
                    }

                    // Make sure the XML has only 1 package.
                    if (packages.Count > 1)
                    {
                        EventLog.ReportError(String.Format("The package info request XML can only contain a single package. (Request: {0})", requestXml));
                        throw new NSComException("The package info request XML can only contain a single package", ErrorCode.NFYSVR_E_INVALIDARG);
                    }

                    // Warn if the xml does not have addresses - hard to tell the reason - this is not a response problem
                    if (addresses.IsNullOrEmpty())
                    {
						//NSClient Agent always has addresses, Agent package manual install does not unless its configured correctly
						EventLog.ReportInfo(String.Format("The package info request XML does not contain any valid addresses - if agent is not manually assigned no results can be expected.  (Request: {0})", requestXml));						
                    }

                    if (!alreadyRedirected && IsDownloadTimeExceeded(totalDownloadTime))
                    {
                        EventLog.ReportVerbose(String.Format("The total download time for this request {0} exceeds the maximum defined value. Loading codebases from the site local to the NS.", totalDownloadTime.ToString()));
                        addresses.Clear();
                        addresses.Add(Server.HostIP);
                    }

                    CodeProfiler.AttachFunctionParameter("requestType", type);
                    CodeProfiler.AttachFunctionParameter("resourceGuid", resource.ToString());
                    CodeProfiler.AttachFunctionParameter("packageGuid", packages.GetAny().ToString());

                    bool localFoundCodebases = foundCodebases;
                    bool localResponseRedirect = responseRedirect;
                    string redirectURL = null;

                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries,
                        delegate(IDatabaseContext ctx2)
                        {
                            // Get the codebases for the specified packages depending on the type
                            PackageCodebaseCollection packageCodebases = null;

                            if (alreadyRedirected)
                            {
                                if (type == PackageRequestType.PackageServer)
                                {
                                    packageCodebases = GetPackageCodebasesForRedirect(requestXml, resource, packages, addresses,
                                                                                      startTime, totalDownloadTime);
                                }
                                else // This should not happened
                                {
                                    // Log the error and throw an exception
                                    EventLog.ReportError(
                                        String.Format(
                                            "The package info request XML does not contain the package server request type and the request was redirected. (Request: {0})",
                                            requestXml));
                                    throw new NSComException("The package info request XML does not contain the package server request type and the request was redirected.",
                                                             ErrorCode.NFYSVR_E_INVALIDARG);
                                }
                            }
                            else
                            {
                                if (type == PackageRequestType.SoftwareDelivery)
                                {
                                    packageCodebases = GetPackageCodebases(requestXml, resource, packages, addresses,
                                                                           startTime, totalDownloadTime);
                                }
                                else if (type == PackageRequestType.PackageServer)
                                {
                                    packageCodebases = GetPackageCodebasesForPkgSvr(requestXml, resource, packages,
                                                                                    addresses, startTime, totalDownloadTime);
                                }
                                else // Request type not found in the XML - this should not happen
                                {
                                    // Log the error and throw an exception
                                    EventLog.ReportError(
                                        string.Format(
                                            "The package info request XML does not contain a request type attribute (Request: {0})",
                                            requestXml));
                                    throw new NSComException("The package info request XML does not contain a request type attribute",
                                                             ErrorCode.NFYSVR_E_INVALIDARG);
                                }
                            }

                            if (packageCodebases.IsNullOrEmpty())
                            {
                                // First time at answering this requestUID.  If a site exists and the requestor's sentRequest flag
                                // is false, check for other package service codebases within this site, if found, redirect to that
                                // package service
                                // Code moved here as it's only applicable when no codebases would be returned.
                                if ((type == PackageRequestType.PackageServer) &&
                                    (IsResourceAllowedToDownloadFromNS(resource) == true ||
                                    (IsDownloadTimeExceeded(totalDownloadTime)))) 
                                {
                                    ISet<Guid> siteIDs = SiteSubnetRelationCache.GetClosestSitesForAddresses(addresses);
                                    siteIDs.AddRange(SiteServiceRelationCache.GetSiteManualAssignmentsByServer(resource));
                                    ISet<Guid> nsSites = SiteSubnetRelationCache.GetClosestSitesForAddresses(Server.HostIPs);
                                    if (siteIDs.ContainsNone(nsSites) == false)
                                    {
                                        redirectURL = CheckForRedirect(requestXml, out localResponseRedirect, resource, packages);
                                        if (localResponseRedirect)
                                            return;
                                    }
                                }
                            }
                            else
                            {
                                //Otherwise, we found codebases and don't need to redirect.  Log this if we were supposed to
                                localFoundCodebases = true;
                            }

                            // If there were no errors, update the request time
                            if (type == PackageRequestType.SoftwareDelivery)
                            {
                                LogPackageRequestTime(packages, addresses);
                            }

                            // Build the response XML to return
                            packageInfo = BuildPackageCodebasesResponse(packageCodebases, type, alreadyRedirected);
                        },
                        delegate(DeadlockRetryArgs retryArgs)
                        {
                            EventLog.ReportWarning(string.Format("Deadlock encountered during GetPackageInfo. This is normal on systems with heavy loads. Request:{0} Retry number: {1}. Exception Details : {2}", requestXml, retryArgs.RetryCount, retryArgs.Exception));
                        });

                    foundCodebases = localFoundCodebases;
                    responseRedirect = localResponseRedirect;
                    if (responseRedirect)
                        return redirectURL;
                }
            }
            catch (NSComException ex)
            {
                // Return the error
                string messageName = "ErrorCode.NFYSVR_E_UNEXPECTED";

                if (ex.ErrorCode == ErrorCode.NFYSVR_E_NOT_READY)
                {
                    messageName = "ErrorCode.NFYSVR_E_NOT_READY";
                }
                else if (ex.ErrorCode == ErrorCode.NFYSVR_E_BUSY)
                {
                    messageName = "ErrorCode.NFYSVR_E_BUSY";
                }
                else if (ex.ErrorCode == ErrorCode.NFYSVR_E_INVALIDARG)
                {
                    messageName = "ErrorCode.NFYSVR_E_INVALIDARG";
                }

                statusCode = ex.ErrorCode;
                statusText = StringManager.GetString(ErrorMessageBaseNameGuid, messageName);

                // Save these so that the error can be returned after the event table is updated
                errorCode = ex.ErrorCode;
                errorText = ex.ToString();
            }
            catch (Exception ex)
            {
                if (Utils.IsSqlDeadlockException(ex))
                {
                    statusCode = ErrorCode.NFYSVR_E_BUSY;
                    statusText = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_E_BUSY");

                    // Save these so that the error can be returned after the event table is updated
                    errorCode = ErrorCode.NFYSVR_E_BUSY;
                    errorText = ex.ToString();

                    // Log the error (this is normal, not an error)
                    EventLog.ReportWarning(String.Format("Unable to get the package info for specified request due to heavy load of the server. The agent will retry again. (Request: {0})", requestXml));
                }
                else
                {
                    statusCode = ErrorCode.NFYSVR_E_UNEXPECTED;
                    statusText = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_E_UNEXPECTED");

                    // Save these so that the error can be returned after the event table is updated
                    errorCode = ErrorCode.NFYSVR_E_UNEXPECTED;
                    errorText = ex.ToString();

                    // Log the error
                    EventLog.ReportError(String.Format("Unable to get the package info for specified request (Request: {0}, Exception: {1})", requestXml, ex.ToString()));
                }
            }
            finally
            {
                // If this was one of the inflight requests, reduce the counter
                if (requestRefcount > 0)
                {
                    Interlocked.Decrement(ref PackageInfoProvider.packageInfoRequests);
                }
            }

            // Update the package info request event
            try
            {
                Boolean tmpCorePackageInfoEvents = Core.LogPackageInfoEvents;
                if (tmpCorePackageInfoEvents == true)
                { 
                    UpdatePackageInfoEventTable(resource, requestXml, packageInfo, statusText, statusCode, startTime, DateTime.UtcNow);
                }
            }
            catch (Exception ex)
            {
                // Log the error
                EventLog.ReportError(String.Format("Unable to update the package info event table (Request: {0}, Exception: {1})", requestXml, ex.ToString()));
            }

            if (errorCode != 0 && !string.IsNullOrEmpty(errorText))
            {
                throw new NSComException(errorText, errorCode);
            }

            return packageInfo;
        }

        /// <summary>
        /// Gets the codebase information to download the specified packages in the redirect scenario.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <param name="addresses">The IP addresses of the requesting resource.</param>
        /// <param name="startTime">The specified start time of the package info request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        private static PackageCodebaseCollection GetPackageCodebasesForRedirect(string requestXml, Guid resource, ISet<Guid> packages, ISet<IPAddress> addresses, DateTime startTime, int totalDownloadTime)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfoProvider", "GetPackageCodebasesForRedirect"))
            {
                PackageCodebaseCollection packageCodebaseCollection = null;

                try
                {
                    bool sitesExist = SiteSubnetRelationCache.SitesExist;
                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "SitesDefined", sitesExist);
                    }

                    // If there are no sites defined, just return the packages from the NS
                    if (!sitesExist)
                    {
                        packageCodebaseCollection = GetNSPackageCodebases(packages);
                    }
                    else
                    {
                        // Get the codebases from the packages in the closest site on the Notification Server
                        if (!IsDownloadTimeExceeded(totalDownloadTime) && CheckNSSitesForPackageServer())
                        {
                            packageCodebaseCollection = GetNSSitesPackageCodebases(packages);

                            if (!packageCodebaseCollection.IsNullOrEmpty())
                            {
                                return packageCodebaseCollection;
                            }
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoNSSiteCodebasesForRedirect", true);
                                }
                            }
                        }
                        else
                        {
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "DownloadTimeoutExceededOrNoPackageServerInNSSiteForRedirect", true);
                            }
                            // Poor download times. Just give me the NS codebases.
                            return GetNSPackageCodebases(packages);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Log the error even this is not the final response - we will have to log "no result" anyway, so we can log this error
                    EventLog.ReportException(string.Format("Unable to get the package codebases for the specified packages in the redirect scenario (Request: {0})", requestXml), e);
                    throw new NSComException("Unable to get the package codebases for the specified packages during redirection", ErrorCode.NFYSVR_E_UNEXPECTED);
                }
                return packageCodebaseCollection;
            }
        }

        /// <summary>
        /// Gets the hostname and codebase to redirect to in the case where the request came from the eh agent.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <returns>The URL to redirect the request to, or an empty string if the request is not redirected.</returns>
        private static string CheckForRedirect(string requestXml, out bool responseRedirect, Guid resource, IEnumerable<Guid> packages)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfo", "CheckForRedirect"))
            {
                responseRedirect = false;
                using (DatabaseContext.GetContext())
                {
                    // We don't need to block the request if the only package server is this one.
                    bool otherPackageServersInNSSite = CheckNSSitesForOtherPackageServers(resource);

                    string redirectUrl = string.Empty;

                    // Determine WHO is requesting the package info.
                    foreach (Guid guid in packages)
                    {
                        PackageItem packageItem = Item.GetItem<PackageItem>(guid);
                        if (packageItem == null)
                            continue;
                        //IsReplicationPackage is not sufficient for 6.x packages -
                        //> should also consider packages with 'ReplicationSourceGuid' set

                        Brareza.NS.ItemManagement.IItemReplication replicationItem = packageItem as Brareza.NS.ItemManagement.IItemReplication;
                        if (replicationItem != null)
                        {
                            Guid nsGuid = replicationItem.ReplicationSourceNSGuid;
                            string nsName = replicationItem.ReplicationSourceNSName;

                            // Find the NS by GUID if name not specified
                            if (string.IsNullOrEmpty(nsName))
                            {
								nsName = Server.GetNSNameFromGUID(nsGuid);
                            }

                            if (!String.IsNullOrEmpty(nsName))
                            {
                                if (nsGuid != Server.OwnerNSGuid)
                                {
                                    if (profiler != null)
                                    {
                                        CodeProfiler.AttachFunctionParameter("ItemReplicationPackage", packageItem.Guid);
                                    }
                                    BlockRequestIfInBackoff(guid, resource, otherPackageServersInNSSite);
                                    responseRedirect = true;

                                    if (!String.IsNullOrEmpty(replicationItem.ReplicationSourceNSUrl))
                                    {
                                        redirectUrl = replicationItem.ReplicationSourceNSUrl + "Agent/GetPackageInfo.aspx";
                                    }
                                    else
                                    {
                                        redirectUrl = String.Format("http://{0}/Brareza/NS/Agent/GetPackageInfo.aspx", nsName);
                                    }
                                }
                            }
                        }

                        if (responseRedirect && redirectUrl != string.Empty)
                        {

                            redirectUrl += "?xml=";
                            redirectUrl += Common.Escaping.Escape(requestXml, EscapeFor.Query);
                            redirectUrl += "&redirect=true";

                            // scrub out any line feeds from the request XML (desperate attempt to resolve SD320 InvalidArgument)
                            redirectUrl = redirectUrl.Replace("\n", string.Empty);

                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter("RedirectUrl", redirectUrl);
                            }
                            break;
                        }
                    }
                    return redirectUrl;
                }
            }
        }

        //Check to see if the requestor is one that hasn't been re-tasked yet
        private static void BlockRequestIfInBackoff(Guid packageGuid, Guid packageServerId, bool otherPackageServersInNSSite)
        {
            if (otherPackageServersInNSSite)
            {
                Guid currentOwner;
                lock (packageRedirects)
                {
                    if (packageRedirects.RequestAllowed(packageGuid, packageServerId, out currentOwner))
                    {
                        packageRedirects.TrackRequest(packageGuid, packageServerId);
                        return;
                    }
                }
                EventLog.ReportVerbose(string.Format("A Request from the specified site is already being processed. Package: {0} PackageServer: {1} Current requestor: {2}", packageGuid, packageServerId, currentOwner));
                throw new NSComException("A Request from the specified site is already being processed.", ErrorCode.NFYSVR_E_BUSY);
            }
        }

        /// <summary>
        /// For the Those pesky diagnostic logs.
        /// </summary>
        /// <param name="collPackages">Packages being requested by a specific addressed resource.</param>
        /// <param name="collAddresses">Addresses associated with /trackable/ resource</param>
        private static void LogPackageRequestTime(IEnumerable<Guid> collPackages, IEnumerable<IPAddress> collAddresses)
        {
            if (SiteSubnetRelationCache.SitesExist == true)
            {
                try
                {
                    ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(collAddresses);

                    using (DatabaseContext ctx = DatabaseContext.GetContext())
                    {
                        SqlCommand cmd = (SqlCommand)ctx.CreateCommand("spPackageSiteActivityLog");
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        foreach (Guid package in collPackages)
                        {
                            foreach (Guid site in closestSiteGuids)
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@SiteGuid", site);
                                cmd.Parameters.AddWithValue("@PackageGuid", package);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Parses the specified package info request XML
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="type">The type of package info to return - either software delivery or package server.</param>
        /// <param name="version">The version id of the request XML.</param>
        /// <param name="packages">The packages associated with the specified resource.</param>
        /// <param name="addresses">The IP addresses associated with the specified resource.</param>
        internal static void ParsePackageInfoRequest(string requestXml, out Guid resource, out PackageRequestType type, out string version, out ISet<Guid> packages, out ISet<IPAddress> addresses, out int totalDownloadTime)
        {
            // Setup the outgoing parameters
            resource = Guid.Empty;
            type = PackageRequestType.Unknown;
            version = "1";
            packages = new Set<Guid>();
            addresses = new Set<IPAddress>();
            totalDownloadTime = 0;

            // Use xpath to parse the XML
            if (!String.IsNullOrEmpty(requestXml))
            {
                StringReader sr = new StringReader(requestXml);
                XPathDocument document = new XPathDocument(sr);
                XPathNavigator navRoot = document.CreateNavigator();
                navRoot.MoveToFirst();

                // Get the resource GUID
                XPathNavigator navAttr = navRoot.SelectSingleNode("/request/@resource");
                if (navAttr == null)
                    throw new NSComException("The package info request XML does not contain a resource attribute", ErrorCode.NFYSVR_E_INVALIDARG);
                
                resource = new Guid(navAttr.Value);

                // Get the type of package info to return - either software delivery or package server
                navAttr = navRoot.SelectSingleNode("/request/@type");
                if (navAttr == null)
                    throw new NSComException("The package info request XML does not contain a type attribute", ErrorCode.NFYSVR_E_INVALIDARG);

                if (String.Compare(navAttr.Value, "codebases", true) == 0)
                    type = PackageRequestType.SoftwareDelivery;
                else if (String.Compare(navAttr.Value, "packageservers", true) == 0)
                    type = PackageRequestType.PackageServer;
                else
                    throw new NSComException("The package info request XML contains an unrecognized request type attribute.", ErrorCode.NFYSVR_E_INVALIDARG);

                // Get the version id
                navAttr = navRoot.SelectSingleNode("/request/@version");
                if (navAttr != null)
                    version = navAttr.Value;
                
                // Get the total download time if specified
                navAttr = navRoot.SelectSingleNode("/request/@totalTime");
                if (navAttr != null)
                    totalDownloadTime = navAttr.ValueAsInt;

                // Get the packages
                XPathNodeIterator itrPackages = navRoot.Select("/request/packages/package");
                foreach (XPathNavigator nav in itrPackages)
                {
                    navAttr = nav.SelectSingleNode("@guid");
                    if (navAttr == null)
                        throw new COMException("The package info request contains package elements without a guid attribute", ErrorCode.NFYSVR_E_INVALIDARG);

                    packages.Add(new Guid(navAttr.Value));
                }

                // Get the addresses
                XPathNodeIterator itrAddresses = navRoot.Select("/request/addresses/address");
                foreach (XPathNavigator nav in itrAddresses)
                {
                    navAttr = nav.SelectSingleNode("@ip");
                    if (navAttr == null)
                        throw new NSComException("The package info request contains address elements without an ip attribute", ErrorCode.NFYSVR_E_INVALIDARG);

                    IPAddress ip = IPAddress.Parse(navAttr.Value);

                    if (ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any) || IPAddress.IsLoopback(ip) || ip.Equals(IPAddress.Broadcast))
                    {
                        // Don't add the loopback, any, or broadcast addresses as they are invalid addresses
                        continue;
                    }

                    addresses.Add(ip);
                }
            }
            else
                throw new NSComException("The package info request is invalid", ErrorCode.NFYSVR_E_INVALIDARG);
        }

		// GUIDs are accurate as of release 6.0.  Old packages in the database
		// without specifically updated guids may break this check.
		private static bool PackageServerAgentCheck(IEnumerable<Guid> packages)
		{
			Set<Guid> PackageServerAgentPackages = new Set<Guid> {
				new Guid("{6C821F5E-5BF4-407F-A6FF-ABB85EEE0418}"),     //Package Server Agent eXpress
				new Guid("{C7585436-8DD6-46e8-89EF-E9FDFD349EBD}"),     //Package Server Ag-1.4 patch 1.1 eXpress
				new Guid("{276CD525-FFDB-4bfd-B759-57F85F5258D4}"),     //Package Server Ag-2.5 Upgr eXpress
				new Guid("{43050ED6-CC6C-402c-9595-7353D282B2A1}"),     //Package Server Ag-2.5 patch 1.1 eXpress
				new Guid("{4925AAC7-E2DD-4fc7-8C1D-DFC822CD0263}"),     //Package Server Ag-Win64 (PS6.0) eXpress
				new Guid("{6D9DC206-0C84-4691-B985-72BFA8AC8C5C}")      //Package Server Ag-x64 (PS6.1) eXpress
				};

			return !PackageServerAgentPackages.ContainsNone(packages);
		}

        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <param name="addresses">The IP addresses of the requesting resource.</param>
        /// <param name="startTime">The specified start time of the package info request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        private static PackageCodebaseCollection GetPackageCodebases(string requestXml, Guid resource, IEnumerable<Guid> packages, IEnumerable<IPAddress> addresses, DateTime startTime, int totalDownloadTime)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfoProvider", "GetPackageCodebases"))
            {
                PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);
                PackageCodebaseCollection packageCodebaseCollection = null;
                bool logPackageInfoEvents = Core.LogPackageInfoEvents;

                try
                {
                    // Determine if this resource is manually assigned to any sites
                    ISet<Guid> manuallyAssignedPackageServices = SiteServiceLocator.GetSiteServiceIdsByManualAssignment(resource, psController);
                    if (!manuallyAssignedPackageServices.IsNullOrEmpty())
                    {
                        return GetPackageCodebasesByManualAssignment(requestXml, resource, manuallyAssignedPackageServices,
                                                                     packages, startTime, totalDownloadTime, false);
                    }

                    // Determine if there are any sites
                    if (!SiteSubnetRelationCache.SitesExist)
                    {
                        EventLog.ReportVerbose(String.Format("No sites have been defined or imported. Returning package server codebases in subnet. (Request: {0})", requestXml));

                        return GetPackageCodebasesNoSitesDefined(resource, requestXml, packages, addresses, Guid.Empty,
                                                           totalDownloadTime, false);
                    }

                    // Get the packages from the package servers in the closest sites
                    ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(addresses);

                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "ClosestSites", closestSiteGuids);
                    }

                    if (!closestSiteGuids.IsNullOrEmpty())
                    {
                        // Get the package servers in the closest sites
                        ISet<Guid> closestPackageServices = SiteServiceLocator.GetSiteServiceIdsForSites(closestSiteGuids, psController);

                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "ClosestSitePackageServices", closestPackageServices);
                        }

                        if (closestPackageServices.Count > 0)
                        {
                            // Get the codebases ensuring that packages are correctly licensed on the Notification Server
                            packageCodebaseCollection = PackageCodebaseCache.GetInstance().GetPackageCodebasesForPackageServices(packages, closestPackageServices);

                            if (!packageCodebaseCollection.IsNullOrEmpty())
                                return packageCodebaseCollection;
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoReadySameSiteCodebases", true);
                                }

                                // Getting of the codebases blocked due agent package install/upgrade.

                                if (PackageServerAgentCheck(packages))
                                {
                                    if (profiler != null)
                                    {
                                        CodeProfiler.AttachFunctionParameter(profiler, "PackageServerAgentPackage", true);
                                    }

                                    EventLog.ReportVerbose(String.Format("The resource is contained within one or more sites, but none of the packages are ready within the site(s). The request includes the package server agent package. Returning the NS codebases only. (Request: {0})", requestXml));

                                    if (logPackageInfoEvents)
                                    {
                                        if (string.IsNullOrEmpty(m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV))
                                        {
                                            m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV");
                                        }

                                        UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV, ErrorCode.NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV);
                                    }

                                    //First try to get any sites that are local to the NS
                                    packageCodebaseCollection = GetNSSitesPackageCodebases(packages);

                                    if (!packageCodebaseCollection.IsNullOrEmpty())
                                        return packageCodebaseCollection;
                                    else
                                    {
                                        if (profiler != null)
                                        {
                                            CodeProfiler.AttachFunctionParameter(profiler, "NoReadyNSSiteCodebases", true);
                                        }
                                    }

                                    // If there are no codebases in the site local to the NS, return from the eh's cache or the NS
                                    // Package before 6.3 was not able to be downloaded from the NS so there are no codebases in the subnet cache on the PS
                                    return GetNSPackageCodebases(packages);
                                }
                            }
                        }
                        else // The resource is contained within one or more sites, but none of the sites contain package servers.
                        {
                            // Log the warning
                            EventLog.ReportVerbose(String.Format("The resource is contained within one or more sites, but none of the sites contain any package servers. Returning the NS codebases only. (Request: {0})", requestXml));

                            if (logPackageInfoEvents)
                            {
                                if (string.IsNullOrEmpty(m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV))
                                {
                                    m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV");
                                }

                                UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV, ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV);
                            }

                            if (!CheckNSSitesForPackageServer())
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoPSInNSSite", true);
                                }
                                // This could be when the NS shows up in a site or the PS is getting dumb.
                                return GetNSPackageCodebases(packages);
                            }

                            // The resource is local to a site but no package servers in that site
                            // Return anything we can get from any site that has a PS associated
                            packageCodebaseCollection = GetNSSitesPackageCodebases(packages);

                            if (!packageCodebaseCollection.IsNullOrEmpty())
                                return packageCodebaseCollection;
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoReadyNSSiteCodebases", true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Log the warning
                        EventLog.ReportVerbose(String.Format("The resource is not contained within any sites. (Request: {0})", requestXml));

                        if (logPackageInfoEvents)
                        {
                            if (m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE == string.Empty)
                            {
                                m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE");
                            }
                            UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE, ErrorCode.NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE);
                        }
                        // else - Don't log the event - the assumption is that the client is set correctly by the automatic installation so the error already showed up in the event log otherwise the assumption is the user has chosen this behavior.

                        // The resource is not contained within any defined sites
                        // Return any codebases from a site that has a package server
                        if (!CheckNSSitesForPackageServer())
                        {
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "NoPSInNSSite", true);
                            }
                            return GetNSPackageCodebases(packages);
                        }                        
                    
                        packageCodebaseCollection = GetNSSitesPackageCodebases(packages);

                        if (!packageCodebaseCollection.IsNullOrEmpty())
                            return packageCodebaseCollection;
                        else
                        {
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "NoReadyNSSiteCodebases", true);
                            }
                        }
                    }

                    // If request took too long or this is a package server agent package,
                    // just give me the NS codebases
                    if (IsDownloadTimeExceeded(totalDownloadTime) || PackageServerAgentCheck(packages))
                    {
                        if( profiler != null )
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "TimeOutOrPSAgentPackage", true);
                        }

                        EventLog.ReportVerbose(String.Format("There are no ready codebases in the site local to the NS. Returning NS codebases. (Request: {0})", requestXml));
                        return GetNSPackageCodebases(packages);
                    }

                    // There are no package codebases in the sites local to the NS, return nothing.
                    // This most likely means that the package servers are currently downloading the packages and when they're done
                    // the client will get the codebases.
                    EventLog.ReportVerbose(String.Format("Advising the resource to try again later. (Request: {0})", requestXml));

                    if (logPackageInfoEvents)
                    {
                        if (m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY == string.Empty)
                        {
                            m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY");
                        }
                        UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY, ErrorCode.NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY);
                    }
                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "NoCodebases", true);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    // Log the error
                    EventLog.ReportError(String.Format("Unable to get the package codebases for the specified packages (Request: {0}, Exception: {1})", requestXml, e.ToString()));
                    throw new NSComException("Unable to get the package codebases for the specified packages", ErrorCode.NFYSVR_E_UNEXPECTED);
                }
            }
        }

        /// <summary>
        /// Gets the codebases for the specified packages and resource that are manually assigned.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <param name="startTime">The specified start time of the package info request.</param>
        private static PackageCodebaseCollection GetPackageCodebasesByManualAssignment(string requestXml, Guid resource, ISet<Guid> manuallyAssignedPackageServices, IEnumerable<Guid> packages, DateTime startTime, int totalDownloadTime, bool packageServerRequest)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfoProvider", "GetPackageCodebasesByManualAssignment"))
            {
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "PackageServerRequest", packageServerRequest);
                }
                try
                {
                    bool logPackageInfoEvents = Core.LogPackageInfoEvents;
                    PackageCodebaseCollection packageCodebaseCollection;
                    PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);
                
                    Guid thisPackageService = Guid.Empty;
                    if (packageServerRequest)
                    {
                        // Get this package service so that it can be removed from the PS GUID collection. Don't give the same PS content to itself.
                        thisPackageService = SiteServiceRelationCache.GetSiteServiceByComputerByType(resource, psController);
                        manuallyAssignedPackageServices.Remove(thisPackageService);
                    }

                    PackageCodebaseCache packageCodebaseCache = PackageCodebaseCache.GetInstance();

                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "PackageServicesByManualAssignment", manuallyAssignedPackageServices);
                    }

                    if (!IsDownloadTimeExceeded(totalDownloadTime))
                    {
                        // Get the codebases ensuring that packages are correctly licensed on the Notification Server
                        if (manuallyAssignedPackageServices.Count > 0)
                        {
                            packageCodebaseCollection = packageCodebaseCache.GetPackageCodebasesForPackageServices(packages, manuallyAssignedPackageServices);

                            if (!packageCodebaseCollection.IsNullOrEmpty())
                            {
                                return packageCodebaseCollection;
                            }
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoReadyPackageCodebasesByManualAssignment", true);
                                }
                            }
                        }
                        else
                        {
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "OnlyManuallyAssignedPackageServerWasSelfInPackageServerRequest", true);
                            }
                        }
                    }
                    else
                    {
                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "ManualAssignedPackageCodebasesSkippedDueToTimeout", true);
                        }
                    }

                    // If we got here, some site_server may be alive and download time exceeded (or PS is requesting/searching) - send requestor more choices 
                    // from sites which are not manually assigned
                    // Maybe the requestor do not use them, because use manually assigned (we do not know which service is alive). But anyway, do not
                    // send empty response.
                    if (packageServerRequest || IsDownloadTimeExceeded(totalDownloadTime) ||
                        SiteServiceRelationCache.GetSiteServersByType(psController).Count == 0 ||
                        PackageServerAgentCheck(packages))
                    {
                        // Dumb pkgsvrs are SERVER=NS so getting here they don't have codebases.
                        if (packageServerRequest && IsDownloadTimeExceeded(totalDownloadTime) == false && 
                            IsResourceAllowedToDownloadFromNS(resource) == false)
                        {
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "NoCodebasesDueToConstrained", true);
                            }
                            return null;
                        }

                        if (profiler != null && packageServerRequest == false)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "DownloadTimeExceededOrNoPackageServersOrPackageServerAgentPackage", true);
                        }

                        // If this is a site, try and find a codebase in the site
                        if (SiteSubnetRelationCache.SitesExist)
                        {
                            packageCodebaseCollection = GetNSSitesPackageCodebases(packages, thisPackageService);

                            if (!packageCodebaseCollection.IsNullOrEmpty())
                                return packageCodebaseCollection;
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoReadyNSSiteCodebases", true);
                                }
                            }
                        }

                        // If there are no codebases in the site local to the NS, then return codebases from the NS
                        EventLog.ReportVerbose(String.Format("Returning NS codebases. (Request: {0})", requestXml));
                        return GetNSPackageCodebases(packages);
                    }
                    else
                    {
                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "NoCodebases", true);
                        }

                        return null;
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportError(String.Format("Unable to get the package codebases for the specified packages (Resource: {0}, Packages: {1}, Exception: {2})", resource.ToString("B"), packages, e.ToString()));
                    throw new NSComException("Unable to get the package codebases for the specified packages", ErrorCode.NFYSVR_E_UNEXPECTED);
                }
            }
        }

        /// <summary>
        /// Gets the codebases from the packages in the closest site on the Notification Server.
        /// </summary>
        /// <param name="packages">The packages to get codebase information for.</param>
        /// <returns>The codebases for the specified packages on the NS</returns>
        private static PackageCodebaseCollection GetNSSitesPackageCodebases(IEnumerable<Guid> packages)
        {
            // Pass in Guid.Empty for thisPackageService since we don't allow spamming PSes
            return GetNSSitesPackageCodebases(packages, Guid.Empty);
        }

        private static PackageCodebaseCollection GetNSSitesPackageCodebases(IEnumerable<Guid> packages, Guid thisPackageService)
        {
            // Get the NS host IP addresses
            IPAddress[] hostIP = Server.HostIPs;
            if (!hostIP.IsNullOrEmpty())
            {
                SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);

                // Get the closest sites to the NS(s)
                ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(hostIP);

                // Get the package servers in the closest sites
                ISet<Guid> closestPackageServers = SiteServiceLocator.GetSiteServiceIdsForSites(closestSiteGuids, psController);

                // Drop "this package service" since this is a "fifth level call".  They should already know about their own packages.
                closestPackageServers.Remove(thisPackageService);

                // Lastly, get the codebases ensuring that packages are correctly licensed on the Notification Server
                return PackageCodebaseCache.GetInstance().GetPackageCodebasesForPackageServices(packages, closestPackageServers);
            }
            else
                return new PackageCodebaseCollection();
        }

        internal static ISet<Guid> GetNSSites()
        {
            IPAddress[] hostIP = Server.HostIPs;
            if (!hostIP.IsNullOrEmpty())
            {
                return SiteSubnetRelationCache.GetClosestSitesForAddresses(hostIP);
            }
            else
                return new Set<Guid>();
        }

        /// <summary>
        /// Check if there are any NS sites with package servers.
        /// </summary>
        /// <returns>True if there is a package server.</returns>
        public static bool CheckNSSitesForPackageServer()
        {
            // Get the NS host IP addresses
            IPAddress[] hostIPs = Server.HostIPs;
            bool hasPackageServers = false;
            if (!hostIPs.IsNullOrEmpty())
            {
                SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);

                // Get the closest sites to the NS(s)
                ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(hostIPs);

                foreach (Guid guid in closestSiteGuids)
                {
                    // Get the package servers in the closest sites
                    if (SiteServiceRelationCache.GetSiteServersInSite(guid, psController).Count != 0)
                    {
                        hasPackageServers = true;
                        break; // Checked
                    }

                    if (SiteServiceRelationCache.GetSiteServicesManuallyAssignedToSite(guid, psController).Count != 0)
                    {
                        hasPackageServers = true;
                        break; // Checked
                    }
                }
            }
            return hasPackageServers;
        }

        /// <summary>
        /// Check if there are any NS sites with package servers other than the specified one.
        /// </summary>
        /// <returns>True if there is another package server.</returns>
        private static bool CheckNSSitesForOtherPackageServers(Guid packageServer)
        {
            SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);

            Guid currentService = SiteServiceRelationCache.GetSiteServiceByComputerByType(packageServer, psController);
            
            // Get the NS host IP addresses
            IPAddress[] hostIPs = Server.HostIPs;
            bool hasPackageServers = false;
            if (!hostIPs.IsNullOrEmpty())
            {

                // Get the closest sites to the NS(s)
                ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(hostIPs);

                ISet<Guid> tempGuids;

                foreach (Guid guid in closestSiteGuids)
                {
                    // Get the package servers in the closest sites
                    tempGuids = SiteServiceRelationCache.GetSiteServicesInSite(guid, psController);
                    tempGuids.Remove(currentService);

                    if (tempGuids.Count > 0) 
                    {
                        hasPackageServers = true;
                        break; // Checked
                    }

                    tempGuids = SiteServiceRelationCache.GetSiteServicesManuallyAssignedToSite(guid, psController);
                    tempGuids.Remove(currentService);

                    if (tempGuids.Count > 0) 
                    {
                        hasPackageServers = true;
                        break; // Checked
                    }
                }
            }
            return hasPackageServers;
        }

        private static bool IsDownloadTimeExceeded(int totalDownloadTime)
        {
            return (totalDownloadTime > Core.MaxAgentDownloadTryingTimeMins &&
                    Core.MaxAgentDownloadTryingTimeMins > 0);
        }
        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource
        /// if no sites have been defined at all.  We're returning resources in the same subnet as the 
        /// resource.  Used to be just PackageServer Agents, but we're expanding this to all client new client agents.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource if this is a direct request.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <param name="addresses">The IP addresses of the requesting resource.</param>
        /// <param name="requestingPackageServer">If this is called inderectly, this is the item guid of the requesting resource, otherwise Guid.Empty</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        private static PackageCodebaseCollection GetPackageCodebasesNoSitesDefined(Guid resource, string requestXml, 
            IEnumerable<Guid> packages, IEnumerable<IPAddress> addresses, Guid requestingPackageServer, 
            int totalDownloadTime, bool packageServer)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfoProvider", "GetPackageCodebasesNoSitesDefined"))
            {
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "PackageServerRequest", packageServer);
                }
                try
                {
                    bool logPackageInfoEvents = Core.LogPackageInfoEvents;
                    PackageCodebaseCollection packageCodebaseCollection;
                    PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);
                   
                    Guid thisPackageService = Guid.Empty;
                    if (requestingPackageServer != Guid.Empty)
                        thisPackageService = SiteServiceRelationCache.GetSiteServiceByComputerByType(requestingPackageServer, psController);

                    PackageCodebaseCache packageCodebaseCache = PackageCodebaseCache.GetInstance();

                    // Get the packageservers in the same subnet as this resource.
                    ISet<Guid> psSiteServices = SiteServiceLocator.GetSiteServiceIdsForAddressesBySubnet(addresses, psController);

                    // Get this package service so that it can be removed from the PS GUID collection. Don't give the same PS content to itself.
                    psSiteServices.Remove(thisPackageService);

                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "PackageServicesBySubnet", psSiteServices);
                    }
                    
                    // Get the codebases ensuring that packages are correctly licensed on the Notification Server
                    packageCodebaseCollection = packageCodebaseCache.GetPackageCodebasesForPackageServices(packages, psSiteServices);

                    if (!packageCodebaseCollection.IsNullOrEmpty())
                    {
                        // Log the warning
                        if (logPackageInfoEvents)
                        {
                            if (string.IsNullOrEmpty(m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET))
                            {
                                m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET");
                            }
                            UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET, ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET);
                        }

                        // If we got it, return it to the client
                        return packageCodebaseCollection;
                    }
                    else // Don't have codebaes in this subnet
                    {
                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "NoReadyPackageCodebasesBySubnet", true);    
                        }
                    }

                    // Try to get the codebases on any package service.
                    //get a list of ALL package service guids.
                    psSiteServices = SiteServiceRelationCache.GetSiteServicesByType(psController);
                    //remove the current packageservice, since it is in a subnet that doesn't have any valid codebases.
                    psSiteServices.Remove(thisPackageService);

                    packageCodebaseCollection = packageCodebaseCache.GetPackageCodebasesForPackageServices(packages, psSiteServices);

                    if (!packageCodebaseCollection.IsNullOrEmpty())
                    {
                        // Log the warning
                        if (logPackageInfoEvents)
                        {
                            if (string.IsNullOrEmpty(m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS))
                            {
                                m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS");
                            }
                            UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS, ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS);
                        }
                        return packageCodebaseCollection;
                    }else{
                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "NoReadyPackageCodebasesOnAnyPackageService", true);
                        }                        
                    }

                    // If request took too long or there are no package servers at all or we are un-named, give me the NS codebases
                    if (packageServer || IsDownloadTimeExceeded(totalDownloadTime) ||
                        SiteServiceRelationCache.GetSiteServersByType(psController).Count == 0 ||
                        PackageServerAgentCheck(packages))
                    {
                        if (profiler != null && packageServer == false)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "DownloadTimeExceededOrNoPackageServersOrPackageServerAgentPackage", true);
                        }

                        // Log the warning
                        if (logPackageInfoEvents)
                        {
                            if (m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES == string.Empty)
                            {
                                m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES = StringManager.GetString(ErrorMessageBaseNameGuid, "ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES");
                            }
                            UpdatePackageInfoEventTableWarning(resource, requestXml, m_ErrorMsg_NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES, ErrorCode.NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES);
                        }
                        // Technically this is not an error, so don't log it as one
                        EventLog.ReportVerbose(String.Format("There are no ready codebases in the subnet local to the NS. Returning NS codebases. (Request: {0})", requestXml));

                        // Package before 6.3 was not able to be downloaded from the NS so there are no codebases in the subnet on the PS
                        return GetNSPackageCodebases(packages);
                    }else{
                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "NoCodebases", true);
                        }
                    }
                    return null;
                }
                catch (Exception e)
                {
                    // Log the error
                    EventLog.ReportError(String.Format("Unable to get the package codebases for the specified packages (Resource: {0}, Packages: {1}, Exception: {2})", resource.ToString("B"), packages, e.ToString()));
                    throw new NSComException("Unable to get the package codebases for the specified packages", ErrorCode.NFYSVR_E_UNEXPECTED);
                }
            }
        }


        /// <summary>
        /// Gets the codebase information to download the specified packages for the requesting resource.  This
        /// will most be used by the PackageServer Agent, but it was generalized enough for it to be used by
        /// the downloading of replication packages.
        /// </summary>
        /// <param name="requestXml">The XML describing the package info request.</param>
        /// <param name="resource">The item guid of the requesting resource.</param>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <param name="addresses">The IP addresses of the requesting resource.</param>
        /// <param name="startTime">The specified start time of the package info request.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        private static PackageCodebaseCollection GetPackageCodebasesForPkgSvr(string requestXml, Guid resource, IEnumerable<Guid> packages, IEnumerable<IPAddress> addresses, DateTime startTime, int totalDownloadTime)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("PackageInfoProvider", "GetPackageCodebasesForPkgSvr"))
            {
                PackageCodebaseCollection packageCodebaseCollection = null;

                try
                {
                    // Determine the package service type of the client
                    PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);
                    Guid thisPackageService = SiteServiceRelationCache.GetSiteServiceByComputerByType(resource, psController);

                    // Determine download option
                    bool packageServerDownloadFromNSOnly = false;
                    using (RegistryKey hklmRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\eXpress\Notification Server"))
                    {
                        if (hklmRegKey != null)
                        {
                            object valueObject = hklmRegKey.GetValue("PkgSvrDwonloadFromNSOnly", 0);
                            packageServerDownloadFromNSOnly = StringUtils.IsTrueText(valueObject.ToString());

                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "DownloadFromNSOnly(IfNoSites)", packageServerDownloadFromNSOnly);
                            }
                        }
                    }

                    bool sitesDefined = SiteSubnetRelationCache.SitesExist;

                    if (profiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "SitesDefined", sitesDefined);
                    }

                    // If the resource is a package server and is not defined in any site and licensing does not allow it to download from the NS directly
                    // then so not send the codebases for package(s) so that it will retry later.
                    // This was added in 6.3 to license dumb package servers
                    // If we don't have sites, then that's okay, use the NS
                    if (!sitesDefined && packageServerDownloadFromNSOnly)
                    {
                        // Package before 6.3 was not able to be downloaded from the NS so there are no codebases in the subnet cache on the PS
                        packageCodebaseCollection = GetNSPackageCodebases(packages);
                    }
                    else
                    {
                        // OK, the PS is already somewhere, let's figure out where.
                        // Determine if this resource is manually assigned to any sites
                        ISet<Guid> manuallyAssignedPackageServices = SiteServiceLocator.GetSiteServiceIdsByManualAssignment(resource, psController);
                        if (!manuallyAssignedPackageServices.IsNullOrEmpty())
                        {
                            return GetPackageCodebasesByManualAssignment(requestXml, resource, manuallyAssignedPackageServices, packages, startTime, totalDownloadTime, true);
                        }

                        // Determine if there are any sites
                        if (!sitesDefined)
                        {
                            return GetPackageCodebasesNoSitesDefined(resource, requestXml, packages, addresses, resource, totalDownloadTime, true);
                        }

                        // Get the packages from the package servers in the closest sites
                        ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(addresses);

                        if (profiler != null)
                        {
                            CodeProfiler.AttachFunctionParameter(profiler, "ClosestSites", closestSiteGuids);
                        }

                        // Get the package servers in the closest sites
                        if (!closestSiteGuids.IsNullOrEmpty())
                        {
                            // Get the package servers in the closest sites
                            ISet<Guid> closestPackageServices = SiteServiceLocator.GetSiteServiceIdsForSites(closestSiteGuids, psController);

                            // Drop "this package service" since this is a "fifth level call".  They should already know about their own packages.
                            closestPackageServices.Remove(thisPackageService);

                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "ClosestPackageServices", closestPackageServices);
                            }
                            // We can't piggyback if no one is there
                            if (closestPackageServices.Count > 0)
                            {
                                // Get the codebases ensuring that packages are correctly licensed on the Notification Server
                                packageCodebaseCollection = PackageCodebaseCache.GetInstance().GetPackageCodebasesForPackageServices(packages, closestPackageServices);
                                // If packages are found, send them
                                if (!packageCodebaseCollection.IsNullOrEmpty())
                                    return packageCodebaseCollection;
                            }
                            //If someone was there, but we didn't get the package codebases, why did we get this far?
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "NoReadyClosestSitePackgeCodebases", true);
                            }

                            //If we aren't allowed to go to the NS, and we're not over the time, quit
                            if (!IsResourceAllowedToDownloadFromNS(resource) && !IsDownloadTimeExceeded(totalDownloadTime))
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoCodebasesDueToConstrained", true);
                                }
                                return null;
                            }

                            // Try to get the codebases from all of the sites that have a package server and are not our own
                            if (profiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(profiler, "PrimaryPSOrTimeout", true);
                            }
                        }

                        packageCodebaseCollection = GetNSSitesPackageCodebases(packages, thisPackageService);

                        if (!packageCodebaseCollection.IsNullOrEmpty())
                            return packageCodebaseCollection;
                        else
                        {
                            //If we're no a primary, but we're over time, hit the NS
                            if ((IsResourceAllowedToDownloadFromNS(resource) == false) && (IsDownloadTimeExceeded(totalDownloadTime) == false))
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoCodebasesDueToConstrained", true);
                                }
                                return null;
                            }
                            else
                            {
                                if (profiler != null)
                                {
                                    CodeProfiler.AttachFunctionParameter(profiler, "NoNSSiteCodebases", true);
                                }
                                return GetNSPackageCodebases(packages);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Log the error
                    EventLog.ReportError(String.Format("Unable to get the package codebases for the specified packages (Request: {0}, Exception: {1})", requestXml, e.ToString()));
                    throw new NSComException("Unable to get the package codebases for the specified packages", ErrorCode.NFYSVR_E_UNEXPECTED);
                }
                return packageCodebaseCollection;
            }
        }

        private static string GetSnapshotUrl()
        {
            UriBuilder uri = new UriBuilder(Server.AgentUrl);
            string preferredHost = Core.PreferredNSHost;
            if (preferredHost != null && preferredHost.Length > 0)
                uri.Host = preferredHost;
            string url = uri.Uri.AbsoluteUri;

            if (url.EndsWith("/"))
            {
                url += "GetPackageSnapshot.aspx";
            }
            else
            {
                url += "/GetPackageSnapshot.aspx";
            }
            return url;
        }
        
        /// <summary>
        /// Gets the codebase information to download the specified packages.
        /// </summary>
        /// <param name="packages">The item guids of the packages to get codebase information for.</param>
        /// <returns>The XML describing the specified packages and how to download them.</returns>
        private static PackageCodebaseCollection GetNSPackageCodebases(Guid resource, IEnumerable<Guid> packages)
        {
            PackageCodebaseCollection packageCodebaseCollection = new PackageCodebaseCollection();
            string url = GetSnapshotUrl();

            try
            {
                // If this is a site_server with SERVER=NS
                if (IsResourceAllowedToDownloadFromNS(resource))
                {
                    // Get the codebases ensuring that packages are correctly licensed on the Notification Server
                    packageCodebaseCollection = PackageCodebaseCache.GetInstance().GetNSPackageCodebases(new GuidCollection(packages), url);
                }
            }
            catch (Exception e)
            {
                // Log the error
                EventLog.ReportError(String.Format("Unable to get the package codebases for the specified packages from the NS (Resource: {0}, Packages: {1}, Exception: {2})", resource.ToString("B"), packages, e.ToString()));
                throw new NSComException("Unable to get the package codebases for the specified packages from the NS", ErrorCode.NFYSVR_E_UNEXPECTED);
            }
            return packageCodebaseCollection;
        }

        private static PackageCodebaseCollection GetNSPackageCodebases(IEnumerable<Guid> packages)
        {
            Guid dummy = Guid.Empty;
            return GetNSPackageCodebases(dummy, packages);
        }

        /// <summary>
        /// Gets the package servers within the site for the specified resource.
        /// </summary>
        /// <param name="resource">The GUID of the resource.</param>
        /// <param name="addresses">The list of addresses to check for sites.</param>
        /// <returns>The package servers within the site for the specified resource.</returns>
        private static ISet<Guid> GetResourcePackageServers(Guid resource, IEnumerable<IPAddress> addresses)
        {
            SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);
            ISet<Guid> closestPackageServices = new Set<Guid>();

            try
            {
                // Get the closest sites
                ISet<Guid> closestSiteGuids = SiteSubnetRelationCache.GetClosestSitesForAddresses(addresses);

                // Get the package servers in the closest sites
                foreach (Guid siteGuid in closestSiteGuids)
                {
                    closestPackageServices.AddRange(SiteServiceRelationCache.GetSiteServicesInSite(siteGuid, psController));
                }
            }
            catch (Exception e)
            {
                // Log the error
                EventLog.ReportError(String.Format("Unable to get the package servers associated with the specified resource (Resource: {0}, Exception: {1})", resource.ToString("B"), e.ToString()));
                throw new NSComException("Unable to get the package servers associated with the specified resource", ErrorCode.NFYSVR_E_UNEXPECTED);
            }
            return closestPackageServices;
        }

        /// <summary>
        /// Gets the package servers within the site for the specified resource.
        /// </summary>
        /// <param name="resource">The GUID of the resource.</param>
        /// <param name="addresses">The string of addresses to check for sites.</param>
        /// <returns>The package servers within the site for the specified resource.</returns>
        public static ISet<Guid> GetResourcePackageServers(Guid resource, string addresses)
        {
            List<IPAddress> ipList = new List<IPAddress>();

            foreach (string addr in addresses.Split(','))
            {
                ipList.Add(IPAddress.Parse(addr.Trim()));
            }

            return GetResourcePackageServers(resource, ipList);
        }

        /// <summary>
        /// Determines if the specified resource is a package server.
        /// </summary>
        /// <param name="resource">The resource to check.</param>
        /// <returns>True if the resource is a package server, false if the resource is not a package server.</returns>
        public static bool IsResourcePackageServer(Guid resource)
        {
            SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);

            return SiteServiceRelationCache.GetSiteServiceByComputerByType(resource, psController) != Guid.Empty;
        }

        /// <summary>
        /// Builds the response XML specifying the codebases for the specified packages.
        /// </summary>
        /// <param name="packageCodebases">The package codebases for the specified packages.</param>
        /// <returns>The response XML specifying the codebases for the specified packages.</returns>
        private static string BuildPackageCodebasesResponse(PackageCodebaseCollection packageCodebases, PackageRequestType requestType, bool alreadyRedirected)
        {
            string response = string.Empty;

            // Determine if we should generate UNC or HTTP package codebases for NS packages
            bool copyPackagesFromNS = Core.SpeedTestCodebases;
            bool enableNSUNCPackageCodebases = Core.GenerateNSUNCPackageCodebases;
            bool enableNSHTTPPackageCodebases = Core.GenerateNSHTTPPackageCodebases;

            // if neither type of package codebase is allowed to be returned, log an error 
            if (!enableNSUNCPackageCodebases && !enableNSHTTPPackageCodebases)
            {
                EventLog.ReportError("Neither UNC or HTTP package codebases will not be generated for NS packages (Disabled by user).");
            }
            // Notify the admin that nse uncs for packages are not allowed
            else if (!enableNSUNCPackageCodebases)
            {
                EventLog.ReportVerbose("UNC package codebases will not be generated for NS packages (Disabled by user).");
            }
            // Notify the admin that nshttp codebases are not allowed
            else if (!enableNSHTTPPackageCodebases)
            {
                EventLog.ReportVerbose("HTTP package codebases will not be generated for NS packages (Disabled by user).");
            }

            StringWriter responseStringWriter = new StringWriter();
            XmlTextWriter responseWriter = new XmlTextWriter(responseStringWriter);
            responseWriter.Formatting = Formatting.Indented;

            // Create the response element
            responseWriter.WriteStartElement("response");

            if (requestType == PackageRequestType.PackageServer)
                responseWriter.WriteAttributeString("type", "packageservers");
            else if (requestType == PackageRequestType.SoftwareDelivery)
                responseWriter.WriteAttributeString("type", "codebases");
            else
                throw new ArgumentException("Invalid request type specified.");

            if (alreadyRedirected)
            {
                // Add the username/password information for the codebases if applicable
                string domain, username, encryptedPassword, password;
                bool encrypted;
                SWDSupport.GetPackageAccessCredentials(out domain, out username, out password, out encrypted);
                using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
                {
                    encryptedPassword = BasicCrypto.EncryptToBase64String(password, keyInfo);
                }

                if (!String.IsNullOrEmpty(domain))
                    responseWriter.WriteAttributeString("domain", domain);

                responseWriter.WriteAttributeString("username", username);
                responseWriter.WriteAttributeString("password", encryptedPassword);
            }

            // Write the package codebases for each specified package
            if (!packageCodebases.IsNullOrEmpty())
            {
                responseWriter.WriteStartElement("packages");
                foreach (PackageCodebase packageCodebase in packageCodebases)
                {
                    Set<string> packageUrls = new Set<string>();

                    // Write the codebases for the specified package
                    responseWriter.WriteStartElement("package");
                    responseWriter.WriteAttributeString("guid", packageCodebase.Guid.ToString("B"));
                    if (packageCodebase.Codebases.Count > 0)
                    {
                        responseWriter.WriteStartElement("codebases");
                        responseWriter.WriteAttributeString("speedTest", (copyPackagesFromNS == true ? "1" : "0"));

                        foreach (Codebase codebase in packageCodebase.Codebases)
                        {
                            // If we are not allowed to send uncs, skip them.
                            // Also, if we are not allowed to send https/http codebases, skip them
                            if (codebase.Source == Guid.Empty)
                            {
                                if (!enableNSUNCPackageCodebases && codebase.Url.ToLower().StartsWith("file://"))  // Skip UNC codebases
                                {
                                    continue;
                                }
                                
                                if (!enableNSHTTPPackageCodebases && 
                                            (codebase.Url.ToLower().StartsWith("http://") ||
                                            codebase.Url.ToLower().StartsWith("https://")))     // Skip http codebases
                                {
                                    continue;
                                }
                            }

                            String combinedURL = codebase.Url.ToUpper() + "|" + codebase.Snapshot.ToUpper();
                            if (!packageUrls.Contains(combinedURL))
                            {
                                responseWriter.WriteStartElement("codebase");
                                responseWriter.WriteAttributeString("url", codebase.Url);
                                responseWriter.WriteAttributeString("snapshot", codebase.Snapshot);
                                responseWriter.WriteEndElement();
                                packageUrls[combinedURL] = true;
                            }
                        }
                        responseWriter.WriteEndElement();
                    }
                    responseWriter.WriteEndElement();
                }
                responseWriter.WriteEndElement();
            }
            responseWriter.WriteEndElement();

            return responseStringWriter.ToString();
        }

        /// <summary>
        /// Gets the various package servers that a given resource could download a package from based on it's IP address.
        /// </summary>
        /// <param name="address">IP Address of a resource detected during an automatic "buddy system" package download.  Should initally be of the resource requesting the new package.</param>
        /// <param name="package">Guid of the package the resource has requested</param>
        /// <returns>Possible fully qualified URL that the resource may use to dowload the package from.  Returns String.Empty
        /// if no suitable packageserver can be found.</returns>
        private static string ReflectedGetClosestPackageServerUrlForAgentPush(IPAddress address, Guid package)
        {
            string tmpUrl;

            if (address == null)
                throw new ArgumentNullException("Destination ip address must not be null");

            //This will only ever be 1 IP, just going with an array this time around.
            IPAddress[] collAddressesTmp = new IPAddress[] { address };

            //get the package service object.
            PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);

            //get a list of /potential/ sites these addresses might be in
            IEnumerable<Guid> potentialSites = SiteSubnetRelationCache.GetSitesForAddresses(collAddressesTmp);

            //this will prefer a site first, that should fit our prefered scenario for the push.
            if (!Brareza.Common.Collections.Generic.ListHelper.IsNullOrEmpty(potentialSites))
            {
                foreach (Guid tmpSite in potentialSites)
                {
                    ISet<Guid> psSiteServices = SiteServiceRelationCache.GetSiteServicesInSite(tmpSite, psController);

                    Guid[] tmpGuid = new Guid[1];
                    tmpGuid[0] = package;

                    PackageCodebaseCollection codebases = PackageCodebaseCache.GetInstance().GetPackageCodebasesForPackageServices(tmpGuid, psSiteServices);
                    if (ChooseCodebase(codebases, out tmpUrl))
                        return tmpUrl;
                }
            }
            else
            {
                //this is probably a DHCP'd scenario, we get subnet info then.
                IEnumerable<Guid> potentialSubnets = SiteSubnetRelationCache.GetSubnetsForAddresses(collAddressesTmp);

                if (!Brareza.Common.Collections.Generic.ListHelper.IsNullOrEmpty(potentialSubnets))
                {
                    foreach (Guid tmpSubnet in potentialSubnets)
                    {
                        ISet<Guid> psSiteServices = SiteServiceRelationCache.GetSiteServicesInSubnet(tmpSubnet, psController);

                        Guid[] tmpGuid = new Guid[1];
                        tmpGuid[0] = package;

                        PackageCodebaseCollection codebases = PackageCodebaseCache.GetInstance().GetPackageCodebasesForPackageServices(tmpGuid, psSiteServices);
                        if (ChooseCodebase(codebases, out tmpUrl))
                            return tmpUrl;
                    }
                }
            }

            // At this point, if we don't have an answer, we're done.
            return String.Empty;
        }

        private static bool ChooseCodebase(PackageCodebaseCollection codebases, out string choice)
        {
            foreach (PackageCodebase packageCodebase in codebases)
            {
                if (packageCodebase.Codebases != null)
                {
                    foreach (Codebase codebase in packageCodebase.Codebases)
                    {
                        if (codebase.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || codebase.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
                            // returning the first codebase that has an http path
                            choice = codebase.Url;
                            return true;
                        }
                    }
                }
            }

            choice = String.Empty;
            return false;
        }

        /// <summary>
        /// Updates the package info event table with the information from the specified package info request.
        /// </summary>
        /// <param name="resource">The item GUID of the resource making the package info request.</param>
        /// <param name="requestXml">The package info request XML if it was possible to parse, string.empty otherwise.</param>
        /// <param name="packageInfo">The package info response XML.</param>
        /// <param name="statusText">The status text.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="startTime">The time when the request was received (UTC).</param>
        /// <param name="finishTime">The time when the request was finished (UTC).</param>
        private static void UpdatePackageInfoEventTable(Guid resource, string requestXml, string packageInfo, string statusText, int statusCode, DateTime startTime, DateTime finishTime)
        {
            try
            {
                // Truncate the requestXml and packageInfo strings if needed
                if (requestXml.Length > 255)
                    requestXml = requestXml.Substring(0, 245) + " *TRUNC*";

                if (packageInfo.Length > 255)
                    packageInfo = packageInfo.Substring(0, 245) + " *TRUNC*";

                // A hack to prevent tickcounts of 0 - subtract at the last minute so we have reading out of the db
                TimeSpan tickCount = finishTime.Subtract(startTime);
                if (!((int)tickCount.TotalMilliseconds > 0))
                    tickCount = tickCount.Add(new TimeSpan(0, 0, 0, 0, 1));

                DataClassRow newLog = new DataClassRow();
                newLog.AddColumn(new DataClassColumn("StartTime", startTime.ToString("yyyy-MM-dd HH\\:mm\\:ss", CultureInfo.InvariantCulture)));
                newLog.AddColumn(new DataClassColumn("TickCount", ((int)tickCount.TotalMilliseconds).ToString()));
                newLog.AddColumn(new DataClassColumn("StatusCode", statusCode.ToString()));
                newLog.AddColumn(new DataClassColumn("Status", statusText.ToString()));
                newLog.AddColumn(new DataClassColumn("RequestXml", requestXml));
                newLog.AddColumn(new DataClassColumn("PackageInfoXml", packageInfo));
                newLog.AddColumn(new DataClassColumn("RequestSize", requestXml.Length.ToString()));
                newLog.AddColumn(new DataClassColumn("ResponseSize", packageInfo.Length.ToString()));
                newLog.AddColumn(new DataClassColumn("RequestGuid", resource.ToString("B")));

                EventLog.ReportEvent(Core.NSClientPkgInfoRequestDataClassGuid, newLog);
            }
            catch (Exception e)
            {
                EventLog.ReportWarning(String.Format("Unable to update the package info request events table (Exception: {0})", e.ToString()));
            }
        }

        private static void UpdatePackageInfoEventTableWarning(Guid resource, string requestXml, string statusText, int statusCode)
        {
            DateTime time = DateTime.UtcNow;

            UpdatePackageInfoEventTable(resource, requestXml, string.Empty, statusText, statusCode, time, time.AddMilliseconds(-1));
        }

        /// <summary>
        /// Get the PackageServerResoruce.IsPrimary flag/value for the passed in resource.
        /// </summary>
        public static bool IsResourceAllowedToDownloadFromNS(Guid resourceGuid)
        {
            bool retVal = true;
            try
            {
                SiteServiceController psController = Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid);
                Guid thisPackageService = SiteServiceRelationCache.GetSiteServiceByComputerByType(resourceGuid, psController);              
				
				if (thisPackageService != Guid.Empty)
				{
					PackageServiceResource psr = Item.GetItem<PackageServiceResource>(thisPackageService);
					if (psr != null)
						retVal = psr.IsPrimary;
				}
            }
            catch (Exception e)
            {
                string exceptionErr = String.Format("Unable to determine if the specified resource is allowed to download from the Notification Server. By default, this request will be allowed. {0}", e.ToString());
                EventLog.ReportWarning(exceptionErr);
            }
            return retVal;
        }

		[Serializable]
		public class Codebase
		{
			private string url = string.Empty;
			private string snapshot = string.Empty;
			private Guid packageServerGuid = Guid.Empty;

			public Codebase(string url, string snapshot)
				: this(url, snapshot, Guid.Empty)
			{
			}

			public Codebase(string url, string snapshot, Guid packageServerGuid)
			{
				this.url = url;
				this.snapshot = snapshot;
				this.packageServerGuid = packageServerGuid;
			}

			public string Url
			{
				get { return url; }
				set { url = value; }
			}

			public string Snapshot
			{
				get { return snapshot; }
				set { snapshot = value; }
			}

			public Guid Source
			{
				get { return packageServerGuid; }
				set { packageServerGuid = value; }
			}
		}

		[Serializable]
		public class CodebaseCollection : List<Codebase>
		{
			public CodebaseCollection()
			{
			}
		}

		public class PackageCodebase
		{
			private Guid guid = Guid.Empty;
			private CodebaseCollection codebases = new CodebaseCollection();

			public PackageCodebase(Guid guid, CodebaseCollection codebases)
			{
				this.guid = guid;
				this.codebases = codebases;
			}

			public Guid Guid
			{
				get { return guid; }
				set { guid = value; }
			}

			public CodebaseCollection Codebases
			{
				get { return codebases; }
				set { codebases = value; }
			}
		}

		public class PackageCodebaseCollection : Collection<PackageCodebase>
		{
			public PackageCodebaseCollection()
			{
			}
		}
	}
}
