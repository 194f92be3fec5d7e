using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Threading;
using Brareza.NS.AgentManagement.ConnectionProfiles;
using Brareza.NS.AgentManagement.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Discovery;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.TaskManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Threading;

using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.TaskManagement.Common.Execution.Exceptions;

namespace Brareza.NS.AgentManagement
{
	#region AgentPackageBuilder

	/// <summary>
	/// Provides methods to construct agent packages.
	/// </summary>
	internal static class AgentPackageBuilder
	{
		const string LogCategory = "AgentPackageBuilder";

        /// <summary>
        /// Build package as stream of data.
        /// </summary>
        /// <param name="siteIdentifier">Site identifier</param>
        /// <param name="gateways">list of gateways</param>
        /// <param name="resourceTargets">List of resource targets</param>
        /// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams"></param>
        /// <param name="packageParams">Package parameters collection</param>
        /// <param name="packageExpiry">Exact date and time that package is guaranteed to be valid</param>
        /// <returns>Stream of installation package.</returns>
        public static Stream BuildSitePackageStream(string siteIdentifier,
            IEnumerable<InternetGatewayDetails> gateways,
            IEnumerable<Guid> resourceTargets,
            IEnumerable<Guid> organizationalGroups, string additionalInstallParams, AgentPackageParameters packageParams, out DateTime packageExpiry)
        {
            string packageFile = BuildSitePackageFile(siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, packageParams, out packageExpiry);
            if (!string.IsNullOrEmpty(packageFile) && File.Exists(packageFile))
            {
                return new DeleteFileStream(File.OpenRead(packageFile));
            }
            else
            {
                return null;
            }
        }


		/// <summary>
		/// Build package as stream of data. Expiry date calculated automatically: now + number of days defined by configuration
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">list of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
		/// <param name="additionalInstallParams"></param>
		/// <param name="packageExpiry">Exact date and time that package is guaranteed to be valid</param>
		/// <returns>Windows package file created.</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif

		public static string BuildSitePackage(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			out DateTime packageExpiry)
		{
			DateTime defaultExpiryDate = DateTime.Now.AddDays(Configuration.Core.IBCMSiteCertificateExpiryDays);
			return BuildSitePackage(siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, defaultExpiryDate, null, out packageExpiry);
		}

		/// <summary>
		/// Package in file (returned file name).
		/// </summary>
		/// <param name="additionalInstallParams">Additional install parameters</param>
		/// <param name="packageParams">Parameters to be included in package (encryption password, pkg signing option, newsession mode)</param>
		/// <param name="bHTTPs">True if https logging mode</param>
		/// <returns>File name of package.</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildAgentPackage(string additionalInstallParams, AgentPackageParameters packageParams, bool bHTTPs)
		{
			DateTime packageExpiry;
			return BuildSitePackageInternal(bHTTPs ? BuildAgentPackageItemTask.PackageMode.kAgentHTTPSPackage : BuildAgentPackageItemTask.PackageMode.kAgentHTTPPackage, 
                string.Empty,
					  null,
					  null,
					  null,
					  additionalInstallParams,
					  DateTime.MaxValue,
					  packageParams, 
                      out packageExpiry);
		}

		/// <summary>
		/// Build new NOTIFICATION SERVER AGENT installation package
		/// </summary>
		/// <param name="additionalInstallParams">Additional command line parameters which will be propagated to NOTIFICATION SERVER AGENT during rollout</param>
		/// <param name="packageParams">Package parameters (encryption password, signing, exe execution user account)</param>
		/// <param name="bHTTPs">Used only to 'ahead of time' NotificationServerCertificates creation option</param>
		/// <returns>Package file name</returns>
		public static string BuildAgentPackageFile(string additionalInstallParams, AgentPackageParameters packageParams, bool bHTTPs)
		{
			DateTime packageExpiry;
			Guid packageID;
			string installXML;
			BuildAgentPackageItemTask.PackageMode mode = bHTTPs ? BuildAgentPackageItemTask.PackageMode.kAgentHTTPSPackage : BuildAgentPackageItemTask.PackageMode.kAgentHTTPPackage;
			string createDir = BuildSitePackageXml(mode, String.Empty, EmptyCollection<InternetGatewayDetails>.Instance,
												   EmptyCollection<Guid>.Instance, EmptyCollection<Guid>.Instance, additionalInstallParams,
												   DateTime.MaxValue, packageParams, out packageExpiry, out packageID, out installXML);
            return BuildSitePackageFileWindows(mode, String.Empty, createDir, packageParams);
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <returns>Path to package</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildSitePackage(string siteIdentifier,
        IEnumerable<InternetGatewayDetails> gateways,
        IEnumerable<Guid> resourceTargets,
        IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
        DateTime requestedPackageExpiry,
			out DateTime packageExpiry)
		{
			return BuildSitePackage(siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, requestedPackageExpiry, null, out packageExpiry);
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <returns>Path to package</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildSitePackage(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry)
		{
			return BuildSitePackageInternal(BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage, siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, requestedPackageExpiry, packageParams, out packageExpiry);
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="mode">Target mode for AeXNSC.</param>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <returns>Path to package</returns>
		static string BuildSitePackageInternal(BuildAgentPackageItemTask.PackageMode mode, string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry)
		{
			using (var prof = CodeProfiler.StartProfiling(LogCategory, "BuildSitePackageInternal"))
			{
				if (prof != null)
				{
					prof.AttachNotEmpty("site", siteIdentifier);
					prof.Attach("mode", mode);
				}

    		    using (var context = AdminDatabaseContext.GetTopContext() )
                {
                    BuildAgentPackageItemTask task;
                        task = Item.CreateInstance<BuildAgentPackageItemTaskWindows>();
                    task.SiteIdentifier = siteIdentifier;
                    task.Gateways.AddRange(gateways ?? new List<InternetGatewayDetails>());
                    task.ResourceTargets.AddRange(resourceTargets == null ? new GuidCollection() : new GuidCollection(resourceTargets));
                    task.OrganizationalGroups.AddRange(organizationalGroups == null ? new GuidCollection() : new GuidCollection(organizationalGroups));
                    task.AdditionalInstallParams = additionalInstallParams;
                    task.RequestedPackageExpiry = requestedPackageExpiry;
                    task.PackageParams = packageParams;
                    task.Mode = mode;
                    task.Create(Configuration.Core.ProductGuid);
                    Guid taskGuid = task.Guid;
                    string packagePath = String.Empty;
                    string errorMsg = String.Empty;
                    packageExpiry = DateTime.MinValue;
                    try
                    {
                        ItemTaskManager.Start(taskGuid);
                        
                        DateTime loopStartTime = DateTime.UtcNow;

                        ItemTaskState itemTaskState;
                        do
                        {
                            TimeSpan timeSinceLoopStarted = DateTime.UtcNow - loopStartTime;
                            LocalThreadPool.CheckedSleep(timeSinceLoopStarted.TotalSeconds < 10 ? 1000 : 5000, true);
                            itemTaskState = ItemTaskManager.GetItemTaskState(taskGuid);
                        } while ((itemTaskState != null) && (itemTaskState.Status == ItemTaskStatus.Running || itemTaskState.Status == ItemTaskStatus.StartPending));
                        var tri = itemTaskState == null ? null : itemTaskState.Result as BuildAgentPackageItemTask.TaskReturnResult;
                        if (tri == null)
                            throw new BrireRenException("Unable to retrieve package builder task status: " + taskGuid);
                        packagePath = tri.PackageFilePath;
                        packageExpiry = tri.PackageExpiry;
                        errorMsg = tri.ErrorMessage;
                    }
                    catch (TaskStoppedException)
                    {
                        throw;
                    }
                    catch (Exception exc)
                    {
                        EventLog.ReportException("Unexpected exception caught while running build agent package task", exc);
                        errorMsg = exc.Message;
                    }
                    finally
                    {
                        try
                        {
                            if (EventLog.IsVerbose)
                                EventLog.ReportVerbose("Clean up build package task.");
                            if (Item.ItemExists(taskGuid))
                            {
                                Item.DeleteItem(taskGuid);
                            }
                        }
                        catch (Exception exc)
                        {
                            EventLog.ReportException("Failed to delete build package task after completion.", exc);
                        }
                    }
                    if (!String.IsNullOrEmpty(errorMsg))
                        throw new BrireRenException(errorMsg);
                    return (!String.IsNullOrEmpty(packagePath) && File.Exists(packagePath)) ? packagePath : null;
                }
			}
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <returns>Path to package</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildSitePackageFile(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry)
		{
			DateTime defaultExpiryDate = DateTime.Now.AddDays(Configuration.Core.IBCMSiteCertificateExpiryDays);
			return BuildSitePackageFile(siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, defaultExpiryDate, packageParams, out packageExpiry);
		}

		/// <summary>
		/// Registers certificate package in database.
		/// </summary>
		/// <param name="pkgGuid">Package guid</param>
		/// <param name="sPackageDescription">Package description</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Package parameters</param>
		public static void RegisterSitePackage(Guid pkgGuid, string sPackageDescription, DateTime requestedPackageExpiry, AgentPackageParameters packageParams)
		{
			if (pkgGuid == Guid.Empty)
				throw new ArgumentException("Package guid must not be null or empty.", "pkgGuid");
			if (String.IsNullOrEmpty(sPackageDescription))
				throw new ArgumentException("SiteIdentifier must not be null or empty.", "sPackageDescription");
			if (packageParams == null)
				throw new ArgumentException("AgentPackageParameters must not be null.", "packageParams");

			DataAccessLayer<CEMPackageRegistrationDal>.Instance.spCEMPackageRegistrationSave(pkgGuid,
																							 packageParams.PolicyGuid,
																							 packageParams.PlatformType,
																							 sPackageDescription,
																							 DateTime.Now,
																							 requestedPackageExpiry,
                                                                                                                                                                                        0,
                                                                                                                                                                                        packageParams.MaxCertificatesToBeIssued,
																							 packageParams.GetParamsAsXML());
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <returns>Path to package</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildSitePackageFile(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry)
		{
			Guid packageID;
			return BuildSitePackageFile(siteIdentifier, gateways, resourceTargets, organizationalGroups, additionalInstallParams, requestedPackageExpiry, packageParams, out packageExpiry, out packageID);
		}

		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <param name="packageID">Returns unique ID of created package</param>
		/// <returns>Path to package</returns>
#if !DEBUG
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
#endif
		public static string BuildSitePackageFile(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry,
			out Guid packageID)
		{
			string installXML;
			return BuildSitePackageFile(siteIdentifier, gateways, resourceTargets,
										organizationalGroups, additionalInstallParams, requestedPackageExpiry,
										packageParams, out packageExpiry, out packageID, out installXML);
		}


		/// <summary>
		/// Build package file.
		/// </summary>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Build package parameters</param>
		/// <param name="packageID">Returns unique ID of created package</param>
		/// <param name="installXML">Path name of created install xml</param>
		/// <returns>Path to package</returns>
		public static string BuildSitePackageFile(string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry,
			out Guid packageID,
            out string installXML)
		{
			if (String.IsNullOrEmpty(siteIdentifier))
				throw new ArgumentException("SiteIdentifier must not be null or empty", "siteIdentifier");

			string createDir = BuildSitePackageXml(BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage, siteIdentifier, gateways,
												   resourceTargets, organizationalGroups, additionalInstallParams, requestedPackageExpiry,
												   packageParams, out packageExpiry, out packageID, out installXML);
            return BuildSitePackageFileWindows(BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage, siteIdentifier, createDir, packageParams);
        }


		/// <summary>
		/// Adjust Communications Profile information for the CEM agent package.
		/// </summary>
		/// <param name="profile">Instance of Communications Profile</param>
		/// <param name="NSCert">The Notification Server server certificate</param>
		/// <param name="GWCert">The Gateway server certificate</param>
		/// <param name="gateways">List of gateways</param>
		private static void CorrectProfileForCEMInstall(ref ConnectionProfile profile, X509Certificate NSCert, X509Certificate GWCert, IEnumerable<InternetGatewayDetails> gateways)
		{
			using (var prof = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "CorrectProfileForCEMInstall", true))
			{
				//if the profile is not https then we must add https information because in CEM cases
				//we always have to permit https communication to the destination to be successful
				if ((ConnectionProfile.ConnectionOptions.kHTTPs & profile.NSConnectionTypes) == 0)
				{
					EventLog.ReportWarning(
						"Default NS communication profile '" + profile.Name + "' does not contain HTTPs information. It will be populated with default values for CEM package.");

					Uri uriNS = new Uri(Server.BaseBrarezaUrl);

					if (uriNS.Scheme == "http")
					{
						int portHttps;
						if (!Server.GetHTTPSPort(out portHttps))
							throw new InvalidOperationException("Https is not configured for the website which is hosting the NS.  Without this an Internet-based Client Management agent package cannot be correctly created.");

						UriBuilder builderHttps = new UriBuilder("https", uriNS.Host, portHttps, uriNS.PathAndQuery);
						profile.FillProfileFromUri(builderHttps.Uri);
					}
					else
					{
						//uri is already https
						profile.FillProfileFromUri(uriNS);
					}
				}

				//if the profile doesn't have certificate information then we should fill it in for https
				if (profile.SSLCertificate.Count == 0)
				{
					// Add the NS Root CA Certificate chain as well as any user-defined certificates that establish trust
					foreach (X509Certificate2 c in AgentCertificateManager.GetAgentTrustedRootCertificationAuthorities())
						profile.SSLCertificate.Add(Convert.ToBase64String(c.Export(X509ContentType.Cert)));
				}

				//for cem only.
				profile.ContainsCEMData = true;
				profile.CEMTempNSCertificate = Convert.ToBase64String(NSCert.Export(X509ContentType.Pfx, String.Empty));
				profile.CEMTempGWCertificate = Convert.ToBase64String(GWCert.Export(X509ContentType.Pfx, String.Empty));
				profile.CEMGateways = new List<InternetGatewayDetails>(gateways);
				profile.CEMAgentSiteCertificate = new List<string>();
				foreach (X509Certificate2 c in AgentCertificateManager.GetCEMAgentTrustedRootCertificationAuthorities())
					profile.CEMAgentSiteCertificate.Add(Convert.ToBase64String(c.Export(X509ContentType.Cert)));
			}
		}


		/// <summary>
		/// Build package xml.
		/// </summary>
		/// <param name="mode">NH or NH+</param>
		/// <param name="siteIdentifier">Site identifier</param>
		/// <param name="gateways">List of gateways</param>
		/// <param name="resourceTargets">List of resource targets</param>
		/// <param name="organizationalGroups">List of organizational groups</param>
        /// <param name="additionalInstallParams">Additional custom install params to be included in XML and passed to the agent.</param>
		/// <param name="requestedPackageExpiry">Requested date and time when package should expire. Exact expiry may differ because of way how IBCM certificate issuance works</param>
		/// <param name="packageParams">Package parameters</param>
		/// <param name="packageExpiry">Out parameter that contains exact package expiry date and time</param>
		/// <param name="packageID">Out parameter that contains newly generated unique package ID</param>
		/// <param name="installXML">Returns the full path to the install.xml file created in the folder</param>
		/// <returns>Source path containing package content</returns>
		public static string BuildSitePackageXml(BuildAgentPackageItemTask.PackageMode mode,
			string siteIdentifier,
			IEnumerable<InternetGatewayDetails> gateways,
			IEnumerable<Guid> resourceTargets,
			IEnumerable<Guid> organizationalGroups, string additionalInstallParams,
			DateTime requestedPackageExpiry,
			AgentPackageParameters packageParams,
			out DateTime packageExpiry,
			out Guid packageID,
            out string installXML)
		{
			using (var prof = CodeProfiler.StartProfiling(LogCategory, "BuildSitePackageXml"))
			{
				if (prof != null)
				{
					prof.AttachNotEmpty("site", siteIdentifier);
					prof.Attach("mode", mode);
				}

				using (AdminDatabaseContext.GetTopContext())
				{
					if (packageParams == null)
						packageParams = new AgentPackageParameters();//build default

					if (additionalInstallParams == null)
						additionalInstallParams = string.Empty;
					if (additionalInstallParams.IndexOfAny(new char[] { '\n', '\r' }) != -1)
						throw new ArgumentException("Additional installation parameters must not contain newline characters", "additionalInstallParams");

					bool bCEM = mode == BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage;
					bool bHTTPsOrCEM = bCEM || (mode == BuildAgentPackageItemTask.PackageMode.kAgentHTTPSPackage);

					if (bCEM)
					{
						if (gateways == null)
							throw new ArgumentException("Gateways list can not be null", "gateways");
					}

					installXML = string.Empty;
					packageID = Guid.Empty;
					packageExpiry = DateTime.UtcNow;

					X509Certificate2 siteCertificate = null;
					X509Certificate2 searchingNSCert = null;
					if (bCEM)
					{
						// Create package ID first, the certificate request will need it
						packageID = Guid.NewGuid();

						siteCertificate = AgentCertificateManager.IssueSiteCertificate(siteIdentifier, requestedPackageExpiry, packageID);
						packageExpiry = siteCertificate.NotAfter;

						searchingNSCert =
							AgentCertificateManager.IssueNSServerCertificate(siteIdentifier, requestedPackageExpiry, packageID);

						RegisterSitePackage(packageID, siteIdentifier, packageExpiry, packageParams);

						foreach	(Guid resourceGuid in resourceTargets)
						{
							DataAccessLayer<CertificateAssociationDal>.Instance.spCertificateAssociationSave(resourceGuid, searchingNSCert.Thumbprint, "R");
						}
						foreach (Guid ougGuid in organizationalGroups)
						{
							DataAccessLayer<CertificateAssociationDal>.Instance.spCertificateAssociationSave(ougGuid, searchingNSCert.Thumbprint, "O");
						}
					}

					DomainDiscoveryItem nsAgentSettings = (DomainDiscoveryItem)Item.GetItem(Configuration.Core.NSAgentInstallationSettingsItemGuid);

					string sTempPath = Path.GetTempPath();
					string sPackageDirectory;
					do
					{
						sPackageDirectory = Path.Combine(sTempPath, Path.GetRandomFileName());
					} while (Directory.Exists(sPackageDirectory));
					Directory.CreateDirectory(sPackageDirectory);

					ConnectionProfile.ConnectionOptions connectionOptions = (ConnectionProfile.ConnectionOptions.kLogging |
																				((bHTTPsOrCEM) ? ConnectionProfile.ConnectionOptions.kHTTPs : ConnectionProfile.ConnectionOptions.kHTTP));

					ConnectionProfile nsProfile = (ConnectionProfile)Item.GetItem(bCEM ? Configuration.Core.NSCommunicationProfileGuid : nsAgentSettings.NSConnectionProfile,
																		  bCEM ? ItemLoadFlags.Writeable | ItemLoadFlags.NoCache | ItemLoadFlags.Shallow : ItemLoadFlags.Default);

					if (bCEM)
					{
						CorrectProfileForCEMInstall(ref nsProfile, searchingNSCert, siteCertificate, gateways);
					}

					if (BuildAgentPackageItemTask.PackageMode.kAgentHTTPSPackage == mode ||
                        nsAgentSettings.RolloutServerCertificate)
						connectionOptions |= ConnectionProfile.ConnectionOptions.kCertificate;
					if (bCEM)
					{
						connectionOptions |= ConnectionProfile.ConnectionOptions.kCEM |
						                     ConnectionProfile.ConnectionOptions.kCertificate;
					}
					connectionOptions &= ~ConnectionProfile.ConnectionOptions.kBootStrap;

					if (!String.IsNullOrEmpty(packageParams.AgentInstallSettingsXML))
					{
						try
						{
							ShadowAgentSettings settings = new ShadowAgentSettings(packageParams.AgentInstallSettingsXML);
							nsAgentSettings = settings;
						}
						catch (Exception exc)
						{
							EventLog.ReportWarning("Failed to apply custom agent install settings. Default settings will be used instead.", exc);
						}
					}

					// Build the XML
					installXML = InstallPackageUtils.GenerateInstallXML(nsProfile, connectionOptions, nsAgentSettings, Guid.Empty,
																		sPackageDirectory);

					return sPackageDirectory;
				}
			}
		}

		public static string BuildSitePackageFileWindows(BuildAgentPackageItemTask.PackageMode mode, string siteIdentifier, string createDir, AgentPackageParameters packageParams)
		{
			using (var prof = CodeProfiler.StartProfiling(LogCategory, "BuildSitePackageFileWindows"))
			{
				if (prof != null)
				{
					prof.AttachNotEmpty("site", siteIdentifier);
					prof.Attach("mode", mode);
					prof.Attach("createDir", createDir);
				}


				string SMAPackager = Path.Combine(Configuration.Core.InstallPath, @"Bin\Tools\SMAPackager.exe");
				string AeXnscInUse = Path.Combine(Configuration.Core.InstallPath,
												  @"NSCap\bin\Win32\X86\NS Client Package\AeXNSC.exe");
				
				string packageFileName = EnsureSitePackageFileWindows(mode);

				if (EventLog.IsProfile)
					EventLog.ReportProfile("Creating windows site package file will be created at: " + packageFileName);

				string sAguments = String.Format("\"{0}\" -in:\"{1}\" -out:\"{2}\" -add:{3}", SMAPackager, AeXnscInUse,
												 packageFileName, createDir);
				if (!String.IsNullOrEmpty(packageParams.EncPassword))
				{
					sAguments = String.Format("{0} -encrypt -pwd64:{1}", sAguments, Convert.ToBase64String(Encoding.Unicode.GetBytes(packageParams.EncPassword)));
				}
				else
				{
					sAguments = String.Format("{0} -modify", sAguments);
					if (mode == BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage)
						EventLog.ReportWarning("Encryption password is not supplied.");
				}
				if (packageParams.SigningEnabled)
				{
					if (packageParams.CertificateFilePath.Length > 0)
					{
						sAguments += string.Format(" -sign:\"{0}\"", packageParams.CertificateFilePath);
						if (packageParams.PvkPassword.Length > 0)
							sAguments += string.Format(" -signpwd:\"{0}\"", packageParams.PvkPassword);
					}
					else //by thumbprint
						sAguments += string.Format(" -signt:\"{0}\"", packageParams.Thumbprint);
				}
				ProcessStartInfo psi = new ProcessStartInfo(SMAPackager, sAguments)
									   {
										   WorkingDirectory = createDir,
										   CreateNoWindow = true,
										   UseShellExecute = false
									   };

				try
				{
					for (int retryCount = 0; retryCount < 5; retryCount++)
					{
						using (Process proc = new Process())
						{
							proc.StartInfo = psi;
							proc.Start();
							// Wait for process to exit
							proc.WaitForExit();
							if (proc.ExitCode == 110 ||
								proc.ExitCode == 5)
							{
								EventLog.ReportWarning("Package is locked and can't be re-created. Retry will take place...");
								//sleep and try again...
								ProfilingPerformance.Sleep(2000, true);
								continue;
							}
							else if (proc.ExitCode != 0)
							{
								EventLog.ReportWarning(string.Format("Package compression failed with erorr {0}.", proc.ExitCode));
								throw new Exception("Package compression failed.");
							}

							if (EventLog.IsVerbose)
								EventLog.ReportVerbose("Package file '" + packageFileName + "' with description '" + siteIdentifier + "' created.");

							break;
						}
					}
				}
				finally
				{
					//As the last step we delete temp directory where data were compressed.
					Directory.Delete(createDir, true);
				}

				return packageFileName;
			}
		}

		/// <summary>
		/// Creates new empty package file.
		/// </summary>
		/// <returns>New empty package file name.</returns>
		static string EnsureSitePackageFileWindows(BuildAgentPackageItemTask.PackageMode mode)
		{
			//we don't open the file, it is needed by SMA call
			string fileName;
			if (mode == BuildAgentPackageItemTask.PackageMode.kAgentCEMPackage)
			{
				//retrieve temp folder first, do it until we find a random name!
				string sTempPath = Path.GetTempPath();
				string sRandomFileName;
				do
				{
					sRandomFileName = Path.GetRandomFileName();
				} while (File.Exists(Path.Combine(sTempPath, sRandomFileName)));
				fileName = Path.Combine(sTempPath, sRandomFileName);
			}
			else
			{
				fileName = Path.Combine(Brareza.NS.Configuration.Core.InstallPath,
										@"NSCap\bin\Win32\X86\" + (mode == BuildAgentPackageItemTask.PackageMode.kAgentHTTPPackage ? "AeXNSCHTTP.exe" : "AeXNSCHTTPs.exe"));
				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			return fileName;
		}
	}

	#endregion AgentPackageBuilder
}
