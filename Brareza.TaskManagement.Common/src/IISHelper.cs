/*
 * Configures IIS for the Task Server web application: it keeps IIS site names in HKLM registry
 * values, finds the site that hosts the application, creates or repairs the "/Brareza" and
 * "/Brareza/ClientTaskServer" applications, puts them in one shared application pool and removes
 * them again on uninstall. EnsureTaskServerWeb is the main path. It resolves the main site name
 * (registry first, then GetSiteName) and reads that site's ports. It then takes either the remote
 * branch (EnsureRemoteTaskServerWeb, then unlocking the handlers section through appcmd.exe) or
 * the local branch (an optional secondary agent site), and finally adds the application, its
 * security and its pool on each site before one commit. The registry values are the state shared
 * between install and removal: RemoveIISInfrastructure reads the main site name saved during setup
 * and then clears it. Most methods open and dispose their own ServerManager, and IIS changes are
 * persisted only when CommitChanges runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Linq;
using System.Threading;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;
using Brareza.TaskManagement.Common.Configuration;
using Microsoft.Win32;
using Microsoft.Web.Administration;

namespace Brareza.TaskManagement.Common
{
    internal static class IISHelper
    {
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that holds every value named below; these fields are
        /// static but not readonly, so assigning one redirects all later reads and writes.
        /// </summary>
        internal static string BrarezaRegistryPath = @"Software\Brareza";
        internal static string NsWebSiteRegistryValue = "WebSite";
        internal static string NsAgentWebSiteRegistryValue = "AgentWebSite";
        internal static string TsMainWebSiteNameRegistryValue = "TsMainWebSite";
        internal static string TsSecondaryWebSiteNameRegistryValue = "TsSecondaryWebSite";
        /// <summary>
        /// Site-relative application paths are built from these names: "/Brareza" is the parent
        /// application and "/Brareza/ClientTaskServer" the child that hosts the Task Server.
        /// </summary>
        private const string NameVirtualApplicationBrareza = "Brareza";
        private const string VirtualApplicationBrareza = "/" + NameVirtualApplicationBrareza;
        private const string NameVirtualApplicationTaskServer = "ClientTaskServer";
        /// <summary>
        /// Resolves to "/Brareza/ClientTaskServer".
        /// </summary>
        private const string VirtualApplicationTaskServer = "/" + NameVirtualApplicationBrareza + "/" + NameVirtualApplicationTaskServer;
        // Task Server virtual directory name before white labeling, if present it should be removed.
        private const string OldTaskServerVirtualDirectoryName = "ClientTask";

        /// <summary>
        /// The single pool that every application configured here is assigned to;
        /// RemoveTaskServerApplicationPool deletes it only once no application on any site still
        /// names it.
        /// </summary>
        internal const string AlvovioTaskServerAppPool = "Alvovio Task Server AppPool";

        internal static string WebSiteNs { get { return GetRegistryKey(NsWebSiteRegistryValue, "Brareza Main Web Site"); } }
        internal static string WebSiteNsAgent { get { return GetRegistryKey(NsAgentWebSiteRegistryValue, "Agent Only Web Site"); } }

        /// <summary>
        /// Unlike the two read-only properties above, these hold IIS site names directly; assigning
        /// null deletes the registry value, and any other string overwrites it.
        /// </summary>
        internal static string NameOfMainTaskServerWebSite
        {
            get { return GetRegistryKey(TsMainWebSiteNameRegistryValue, "Main site of Task Server"); }
            set { SetRegistryKey(TsMainWebSiteNameRegistryValue, value); }
        }

        internal static string NameOfSecondaryTaskServerWebSite
        {
            get { return GetRegistryKey(TsSecondaryWebSiteNameRegistryValue, "Secondary site of Task Server"); }
            set { SetRegistryKey(TsSecondaryWebSiteNameRegistryValue, value); }
        }

        /// <summary>
        /// Returns string.Empty, never null, when the subkey is absent, the value is absent or the
        /// read throws; keyDescription only feeds the log messages, and any exception is logged
        /// rather than rethrown.
        /// </summary>
        private static string GetRegistryKey(string key, string keyDescription)
        {
            string retVal = string.Empty;

            try
            {
                // read the path from the registry
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(BrarezaRegistryPath))
                {
                    if (regKey != null)
                    {
                        object oPath = regKey.GetValue(key);
                        if (oPath != null)
                        {
                            retVal = oPath.ToString();
                            SellarixLog.ReportInformational(keyDescription + " is '{0}'.", retVal);
                        }
                        else
                        {
                            SellarixLog.ReportInformational("No info about " + keyDescription + " in registry.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SellarixLog.ReportException(ex, "Failed to get resource " + keyDescription + " from the registry '{0}'.", BrarezaRegistryPath);
            }

            return retVal;
        }

        /// <summary>
        /// Unlike GetRegistryKey this catches nothing, so a failure to open the key for writing,
        /// for example without administrative rights, reaches the caller.
        /// </summary>
        private static void SetRegistryKey(string key, string value)
        {
            // remove the record on null value
            if (value == null)
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(BrarezaRegistryPath, true))
                {
                    if (regKey != null)
                    {
                        // Passing false means a value that is already missing is not an error, so
                        // clearing twice is harmless.
                        regKey.DeleteValue(key, false);
                    }
                }
                return;
            }

            // update key
            using (var regKey = Registry.LocalMachine.OpenSubKey(BrarezaRegistryPath, true))
            {
                // The Brareza key is never created here. If it is absent, nothing is written.
                if (regKey != null)
                {
                    regKey.SetValue(key, value);
                }
            }
        }

        internal static void ParseWebPath(string path, out string root, out string name)
        {
            // Both null and "" are rejected with the same exception type.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            // For "/Brareza/ClientTaskServer" root is "Brareza" and name is "ClientTaskServer".
            // A path with no '/' makes Substring throw ArgumentOutOfRangeException.
            root = path.Substring(0, path.LastIndexOf('/')).Trim('/');
            // A trailing slash leaves the name empty: "/Brareza/" gives root "Brareza" and name
            // "".
            name = path.Substring(path.LastIndexOf('/') + 1).Trim('/');
        }

        /// <summary>
        /// Grants each listed right as an Allow rule that child folders and files inherit. The
        /// whole security descriptor is read once, all rules are added to it, and it is written
        /// back in one SetAccessControl call. A rule that fails to add is logged and skipped, while
        /// a failure of the final write propagates.
        /// </summary>
        private static void AddFilePermissions(string path, string accountName, IEnumerable<FileSystemRights> rights)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (string.IsNullOrEmpty(accountName))
            {
                throw new ArgumentNullException("accountName");
            }
            // A missing path is only logged as a warning; the caller continues as if permissions
            // had been set.
            if (Directory.Exists(path) || File.Exists(path))
            {
                // GetAccountSid returns empty for an unknown account, so this serves as an
                // existence check before any ACL is touched.
                if (!string.IsNullOrEmpty(GetAccountSid(accountName)))
                {
                    DirectorySecurity ds = new DirectorySecurity(path, AccessControlSections.All);
                    foreach (FileSystemRights right in rights)
                    {
                        try
                        {
                            SellarixLog.ReportInformational("Allow '{0}' right for '{1}' account to '{2}' folder.", right, accountName, path);
                            ds.AddAccessRule(
                                new FileSystemAccessRule(accountName,
                                right,
                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                PropagationFlags.None,
                                AccessControlType.Allow)
                                );
                        }
                        catch (Exception ex)
                        {
                            SellarixLog.ReportWarning("Failed to allow '{0}' right for '{1}' account to '{2}' folder. {3}", right, accountName, path, ex);
                        }
                    }
                    Directory.SetAccessControl(path, ds);
                    return;
                }

                SellarixLog.ReportInformational("Account '{0}' doesn't exist.", accountName);
                return;
            }

            SellarixLog.ReportWarning("File or directory '{0}' doesn't exist or caller does not have sufficient permissions to read this file.", path);
        }

        /// <summary>
        /// Translates an account name such as "IIS_IUSRS" to the string form of its SID and returns
        /// string.Empty on any failure. An unmapped account is logged as informational, a
        /// trust-relationship failure is not logged at all, and every other error is logged as an
        /// exception.
        /// </summary>
        internal static string GetAccountSid(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                throw new ArgumentNullException(accountName);
            }

            string sid = string.Empty;
            try
            {
                IdentityReference ntAcc = new NTAccount(accountName);
                IdentityReference sidIdentity = ntAcc.Translate(typeof(SecurityIdentifier));
                if (sidIdentity != null)
                {
                    sid = sidIdentity.ToString();
                }
            }
            catch (Exception ex)
            {
                if (ex is IdentityNotMappedException)
                {
                    SellarixLog.ReportInformational("Account '{0}' doesn't exist", accountName);
                }
                else
                {
                    // For some reason IdentityNotMappedException is not thrown for some of the domain accounts
                    int trustRelationshipIndex = ex.Message.StartsWith("The trust relationship between the primary domain and the trusted domain failed.")
                        ? 0
                        : -1;
                    if (trustRelationshipIndex < 0)
                    {
                        SellarixLog.ReportException(ex, "Can't get SID of '{0}'", accountName);
                    }
                }
            }
            return sid;
        }

        internal static void EnsureTaskServerWeb(out WebPorts mainSiteWebPorts)
        {
            // All three inputs are read once up front; WebSite and WebSiteAgent hold registry
            // paths, whereas webSite below holds an IIS site name.
            string webAppDirTaskServer = TaskServerConfiguration.TaskServerWebAppDirectory;
            string WebSite = WebSiteNs;
            string WebSiteAgent = WebSiteNsAgent;

            // Remove the registry values left by old Task Server installations.
            SetRegistryKey("TaskServerWeb", null);
            SetRegistryKey("TaskServerWebSite", null);

            // If there is no site name in the registry, it is located by the web site path
            // or by the site that hosts the Task Server application.
            string webSite = NameOfMainTaskServerWebSite;
            // The name found by lookup is saved so that later runs and RemoveIISInfrastructure act
            // on the same site without repeating the search.
            if (string.IsNullOrEmpty(webSite))
            {
                webSite = GetSiteName(WebSite, VirtualApplicationTaskServer);
                if (string.IsNullOrEmpty(webSite))
                {
                    throw new Exception("Cannot obtain name of main Task Server's site.");
                }
                NameOfMainTaskServerWebSite = webSite;
            }
            // Ports are read before any change is made, and ReadPortsFromSite returns an empty
            // WebPorts rather than throwing when the site cannot be read.
            mainSiteWebPorts = ReadPortsFromSite(webSite);

            SellarixLog.ReportInformational("Name of main Task Server web site: '" + webSite + "'");

            // The SharedSite Task Servers should be configured on remote WebSite
            string webSiteSec = string.Empty;
            // An empty WebSite registry value selects the remote branch; no secondary site is
            // resolved there, so webSiteSec stays empty.
            bool isRemoteMachine = String.IsNullOrEmpty(WebSite);
            if (isRemoteMachine)
            {
                // The remote branch removes "/Brareza/ClientTaskServer" if it exists, so the loop
                // below finds it missing and adds it again with its security settings and pool.
                EnsureRemoteTaskServerWeb(webSite, webAppDirTaskServer);
            }
            else
            {
                webSiteSec = NameOfSecondaryTaskServerWebSite;
                // It was stored as string.empty
                if ((string.IsNullOrEmpty(webSiteSec)) && (!String.IsNullOrEmpty(WebSiteAgent)))
                {
                    // Used only when the registry holds no secondary name and an agent site path
                    // exists; the name is saved below only when one was found.
                    webSiteSec = GetSiteName(WebSiteAgent, VirtualApplicationTaskServer);
                }
                if (!String.IsNullOrEmpty(webSiteSec))
                {
                    NameOfSecondaryTaskServerWebSite = webSiteSec;
                }
            }

            using (ServerManager iisManager = new ServerManager())
            {
                // An empty secondary name is kept in the array and skipped inside the loop, so a
                // single-site setup runs the loop body once.
                string[] webSitesToConfigure = new[]{webSite, webSiteSec};
                // IIS_IUSRS gets read-and-execute on the application folder once, before any site
                // is configured, whether or not the loop finds its sites.
                AddFilePermissions(webAppDirTaskServer, "IIS_IUSRS", new[]{ FileSystemRights.ReadAndExecute });
                foreach (string webSiteName in webSitesToConfigure)
                {
                    if (String.IsNullOrEmpty(webSiteName))
                    {
                        continue;
                    }
                    Site site = iisManager.Sites[webSiteName];
                    if (site == null)
                    {
                        // A missing site is logged and skipped rather than thrown, so the other
                        // site is still configured and committed.
                        SellarixLog.ReportError("The web site could not be found: '"+webSiteName+"', this site will not be accessible and can lead to Task Server inability to serve remote requests.");
                        continue;
                    }

                    if (SellarixLog.IsTrace)
                    {
                        SellarixLog.ReportTrace("Ensuring configuration for web site: '" + webSiteName + "' ...");
                    }

                    //add task server application if it doesn't exist
                    Microsoft.Web.Administration.Application taskServerApp = site.Applications[VirtualApplicationTaskServer];
                    // Authentication settings are applied only when the application is created; an
                    // existing application keeps its authentication but has its pool reassigned
                    // and reconfigured on every run.
                    if (taskServerApp == null)
                    {
                        SellarixLog.ReportInformational("The virtual application '" + VirtualApplicationTaskServer + "' doesn't exist on site '" + webSiteName + "'. Creating ...");
                        site.Applications.Add(VirtualApplicationTaskServer, webAppDirTaskServer);
                        SetApplicationSecurity(iisManager, webSiteName, VirtualApplicationTaskServer);
                    }

                    SellarixLog.ReportInformational("Adjusting application pool for '" + VirtualApplicationTaskServer + "' on site '" + webSiteName + "'");
                    SetAppPool(iisManager, webSiteName, VirtualApplicationTaskServer, true);
                }

                // One commit writes the changes for both sites, including the authentication
                // sections obtained from this same manager; an exception earlier in the block
                // leaves nothing written.
                iisManager.CommitChanges();
            }

            // On a remote site the handlers section of the IIS configuration is unlocked.
            if (isRemoteMachine)
            {
                // This runs after the ServerManager above has committed and been disposed, because
                // appcmd.exe edits the IIS configuration outside that manager.
                EnsureWebConfigSectionHandlersUnlocked();
            }
        }

        /// <summary>
        /// Runs appcmd.exe synchronously with no timeout and logs its combined output. A non-zero
        /// exit code is only logged as a warning, but a failure to start the process throws.
        /// </summary>
        private static void EnsureWebConfigSectionHandlersUnlocked()
        {
            // Run appcmd.exe to unlock the section and collect its output.
            string appcmdPath = Environment.SystemDirectory + @"\inetsrv\appcmd.exe";
            string args = "unlock config -section:system.webServer/handlers";
            ProcessStartInfo startInfo = new ProcessStartInfo(appcmdPath, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };

            using (Process p = new Process())
            {
                p.StartInfo = startInfo;
                StringBuilder sbOutput = null;
                // Both handlers skip empty lines, create their builder only on the first real line
                // and prefix every line with a newline, so a null builder means the stream
                // produced no text.
                p.OutputDataReceived += (source, e) =>
                {
                    if (string.IsNullOrEmpty(e.Data))
                    {
                        return;
                    }
                    if (sbOutput == null)
                    {
                        sbOutput = new StringBuilder(e.Data.Length + 10);
                    }
                    sbOutput.Append(Environment.NewLine + e.Data);
                };
                StringBuilder sbError = null;
                p.ErrorDataReceived += (source, e) =>
                {
                    if (string.IsNullOrEmpty(e.Data))
                    {
                        return;
                    }
                    if (sbError == null)
                    {
                        sbError = new StringBuilder(e.Data.Length + 10);
                    }
                    sbError.Append(Environment.NewLine + e.Data);
                };
                p.Start();
                // Asynchronous reading must begin after Start; reading both streams this way keeps
                // either pipe from filling and blocking the child process.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // With redirected streams the parameterless WaitForExit also waits for the
                // asynchronous readers to finish, so both builders are complete when they are used
                // below.
                p.WaitForExit();

                string innerMessage = "The unlocking of IIS configuration settings using the application \"" + appcmdPath + " " + args +
                    "\" has been " + (p.ExitCode == 0 ? "succeeded." : "failed.");
                if (sbOutput != null)
                {
                    innerMessage += "\r\n\nApplication output:" + sbOutput;
                }
                if (sbError != null)
                {
                    innerMessage += "\r\n\nApplication error:" + sbError;
                }

                if (p.ExitCode == 0)
                {
                    SellarixLog.ReportInformational(innerMessage);
                }
                else
                {
                    SellarixLog.ReportWarning(innerMessage);
                }
            }
        }

        /// <summary>
        /// Looks up the main site from the WebSite registry path and, if "/Brareza" exists there
        /// with a pool set to exactly "v2.0", switches that pool to "v4.0" and commits. Because the
        /// setting belongs to the pool, every application in the same pool is affected, and any
        /// other runtime version is left unchanged.
        /// </summary>
        internal static void EnsureBrarezaAppPoolClrVer()
        {
            // v2.0 is installed to Brareza virtual folder automatically during TS installation. 
            // We need to swhitch the pool bck to v4.0
            string WebSite = WebSiteNs;
            string webSiteMain = GetSiteName(WebSite, VirtualApplicationTaskServer);
            using (ServerManager iisManager = new ServerManager())
            {
                Microsoft.Web.Administration.Application brarezaApp = iisManager.Sites[webSiteMain].Applications[VirtualApplicationBrareza];
                if (brarezaApp == null)
                {
                    return;
                }

                ApplicationPool pool = iisManager.ApplicationPools[brarezaApp.ApplicationPoolName];
                if (pool.ManagedRuntimeVersion == "v2.0")
                {
                    SellarixLog.ReportInformational("The virtual application '" + VirtualApplicationBrareza + "' pool '" + brarezaApp.ApplicationPoolName + "' uses .NET Framework v2.0. It is possibly has been changed during Task Server upgrade. Changing it back to v4.0 ...");
                    pool.ManagedRuntimeVersion = "v4.0";
                    iisManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Makes up to five attempts, waiting 1000 ms between failed attempts but not after the
        /// last one. After the fifth failure the exception is only logged, so EnsureTaskServerWeb
        /// carries on. A false result from TryEnsureRemoteTaskServerWeb, meaning the site is
        /// missing, ends the loop just as success does.
        /// </summary>
        internal static void EnsureRemoteTaskServerWeb(string siteName, string webAppDirTaskServer)
        {
            // The remote site configuration is tried up to 5 times.
            const int maxRetries = 5;

            for (int i = 1; i <= maxRetries; i++)
            {
                try
                {
                    TryEnsureRemoteTaskServerWeb(siteName, webAppDirTaskServer);
                    return;
                }
                catch (ThreadAbortException)
                {
                    // Thread aborts are rethrown so a retry loop cannot absorb a request to end
                    // the thread.
                    throw;
                }
                catch (Exception ex)
                {
                    SellarixLog.ReportException(ex, "[" + i + "/" + maxRetries + "] Failed to ensure remote task server web: stite name=" + siteName + ", directory=" + webAppDirTaskServer);
                    if (i < maxRetries)
                    {
                        SellarixPerformance.Sleep(1000, true);
                    }
                }
            }
        }

        /// <summary>
        /// Makes "/Brareza" an application whose root directory points at the Task Server folder,
        /// converting a legacy "/Brareza" virtual directory if one exists. It then removes the
        /// child applications "/Brareza/ClientTaskServer" and "/Brareza/ClientTask" and a
        /// "/ClientTask" directory inside "/Brareza". Each change is committed as soon as it is
        /// made, so an attempt that fails partway leaves the earlier steps in place for the next
        /// retry.
        /// </summary>
        private static bool TryEnsureRemoteTaskServerWeb(string siteName, string webAppDirTaskServer)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                // Returns false before making any change when the site is absent.
                Site webSite = iisManager.Sites[siteName];
                if (webSite == null)
                {
                    SellarixLog.ReportError("The remote web site could not be found: '" + siteName + "', this site will not be accessible and can lead to Task Server inability to serve remote requests.");
                    return false;
                }

                Microsoft.Web.Administration.Application brarezaApp = webSite.Applications[VirtualApplicationBrareza];
                if (brarezaApp == null)
                {
                    // it's really expected that virtual application "/Brareza" doesn't exist
                    // unless legacy 7.x website with "/Brareza" virtual directory instead of application

                    brarezaApp = webSite.Applications["/"];
                    // A "/Brareza" virtual directory under the root application has to be removed
                    // before an application with the same path can be added.
                    VirtualDirectory brarezaVDir = brarezaApp.VirtualDirectories[VirtualApplicationBrareza];
                    if (brarezaVDir == null)
                    {
                        SellarixLog.ReportInformational("The virtual application '" + VirtualApplicationBrareza + "' does not exist, creating it ...");
                    }
                    else
                    {
                        // Delete  '/Brareza' virtual directory and 
                        // Add '/Brareza' virtual application to site 
                        SellarixLog.ReportInformational("Changing '/Brareza' virtual directory to virtual application ...");
                        brarezaApp.VirtualDirectories.Remove(brarezaVDir);
                    }
                    // The new "/Brareza" application points at the same folder as the Task Server
                    // application added later by EnsureTaskServerWeb.
                    webSite.Applications.Add(VirtualApplicationBrareza, webAppDirTaskServer);
                    // Passing false means an existing pool keeps its settings, while a newly
                    // created pool still gets the v4.0, auto-start, Integrated and 64-bit
                    // settings.
                    SetAppPool(iisManager, siteName, VirtualApplicationBrareza, false);
                    iisManager.CommitChanges();
                }
                else
                {
                    SellarixLog.ReportInformational("The virtual application '" + VirtualApplicationBrareza + "' already exists.");
                    // Change '/Brareza' virtual application physical path if required
                    if (brarezaApp.VirtualDirectories["/"].PhysicalPath != webAppDirTaskServer)
                    {
                        SellarixLog.ReportInformational("Setting physical path of '" + VirtualApplicationBrareza + "' virtual application to '" + webAppDirTaskServer + "' ...");
                        brarezaApp.VirtualDirectories["/"].PhysicalPath = webAppDirTaskServer;
                        iisManager.CommitChanges();
                    }
                }

                // Remove "/Brareza/ClientTask" and "/Brareza/ClientTaskServer" if exist 
                // to keep '/Brareza' and all descendat virtual applications structure
                // under the only virtual directory "/" exposed by 'Brareza' virtual application
                string virtualApplicationTaskMgr = VirtualApplicationTaskServer.Replace(NameVirtualApplicationTaskServer, OldTaskServerVirtualDirectoryName);
                foreach (var aplName in new[] { VirtualApplicationTaskServer, virtualApplicationTaskMgr })
                {
                    // The site and application are looked up again on each pass because the commit
                    // inside the loop changes the collection that earlier references came from.
                    brarezaApp = iisManager.Sites[siteName].Applications[aplName];
                    if (brarezaApp != null)
                    {
                        // Quote: The Delete method does not remove the application from the collection until the next commit.
                        iisManager.Sites[siteName].Applications.Remove(brarezaApp);
                        iisManager.CommitChanges();
                    }
                }

                // Delete the '/ClientTask' virtual directory of the '/Brareza' virtual application
                brarezaApp = iisManager.Sites[siteName].Applications[VirtualApplicationBrareza];
                // The path is relative to the "/Brareza" application, so this is
                // "/Brareza/ClientTask" on the site.
                VirtualDirectory clientTaskVDir = brarezaApp.VirtualDirectories["/ClientTask"];
                if (clientTaskVDir != null)
                {
                    brarezaApp.VirtualDirectories.Remove(clientTaskVDir);
                    iisManager.CommitChanges();
                }
            }

            return true;
        }

        /// <summary>
        /// 1. Remove virtual apps from IIS website.
        /// 2. Remove the Task Server application pool.
        /// 3. Remove the route of virtual apps from IIS web.config.
        /// </summary>
        internal static void RemoveIISInfrastructure()
        {
            // Without a saved site name nothing is removed, not even the application pool.
            string webSite = NameOfMainTaskServerWebSite;
            if (string.IsNullOrEmpty(webSite))
            {
                return;
            }

            using (ServerManager iisManager = new ServerManager())
            {
                // The child application is removed before "/Brareza", because an application that
                // still has children is kept.
                RemoveVirtualApplication(iisManager, webSite, VirtualApplicationTaskServer);
                RemoveVirtualApplication(iisManager, webSite, VirtualApplicationBrareza);
                // The pool is checked last so that the applications removed just before no longer
                // count as using it.
                RemoveTaskServerApplicationPool(iisManager);
            }
            // The saved name is cleared once the IIS work returns, even if an application was kept
            // because it still had children.
            NameOfMainTaskServerWebSite = null;
        }

        /// <summary>
        /// Does nothing when the application is absent. Otherwise it refuses to remove an
        /// application that other applications are nested under: for "/Brareza", a remaining
        /// "/Brareza/ClientTaskServer" keeps it. It then deletes the matching location block from
        /// applicationHost configuration before removing the application and committing.
        /// </summary>
        internal static void RemoveVirtualApplication(ServerManager iisManager, string siteName, string virtualApplication)
        {
            // remove the application
            Microsoft.Web.Administration.Application app = iisManager.Sites[siteName].Applications[virtualApplication];
            if (app == null)
            {
                return;
            }

            if (iisManager.Sites[siteName].Applications.Any(child => child.Path.StartsWith(virtualApplication) && child.Path != virtualApplication))
            {
                SellarixLog.ReportInformational("The virtual application '" + virtualApplication + "' still contains child applications and will not be removed.");
                return;
            }

            SellarixLog.ReportInformational("Removing '" + virtualApplication + "' virtual application.");

            // remove the route of virtual applications from IIS  web.config
            Microsoft.Web.Administration.Configuration config = iisManager.GetApplicationHostConfiguration();
            // The location path is the site name joined to the virtual path, for example "Site1"
            // and "/Brareza" give "Site1/Brareza", which is the form SetApplicationSecurity writes
            // under.
            config.RemoveLocationPath(siteName + virtualApplication);

            iisManager.Sites[siteName].Applications.Remove(app);
            iisManager.CommitChanges();
        }

        /// <summary>
        /// Deletes the shared pool only when it exists and no application on any site is still
        /// assigned to it, then commits immediately.
        /// </summary>
        internal static void RemoveTaskServerApplicationPool(ServerManager iisManager)
        {
            ApplicationPool applicationPool = iisManager.ApplicationPools[AlvovioTaskServerAppPool];
            if (applicationPool == null)
            {
                return;
            }

            bool any = iisManager.Sites.Any(site => site.Applications.Any(application => application.ApplicationPoolName == AlvovioTaskServerAppPool));
            if (any)
            {
                SellarixLog.ReportInformational("The Application Pool 'Alvovio Task Server AppPool' still hosts some virtual applications and will not be removed.");
                return;
            }

            SellarixLog.ReportInformational("Removing Application Pool 'Alvovio Task Server AppPool'.");
            applicationPool.Delete();
            iisManager.CommitChanges();
        }

        /// <summary>
        /// Writes authentication settings into applicationHost configuration for the "site + path"
        /// location, leaving only Windows authentication enabled. Nothing is committed here; the
        /// changes are written by the caller's CommitChanges on the same ServerManager.
        /// </summary>
        private static void SetApplicationSecurity(ServerManager iisManager, string siteName, string virtualPath)
        {
            Microsoft.Web.Administration.Configuration config = iisManager.GetApplicationHostConfiguration();
            string applicationPath = siteName + virtualPath;

            ConfigurationSection anonymousAuthenticationSection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", applicationPath);
            anonymousAuthenticationSection["enabled"] = false;

            ConfigurationSection digestAuthenticationSection = config.GetSection("system.webServer/security/authentication/digestAuthentication", applicationPath);
            digestAuthenticationSection["enabled"] = false;

            ConfigurationSection basicAuthenticationSection = config.GetSection("system.webServer/security/authentication/basicAuthentication", applicationPath);
            basicAuthenticationSection["enabled"] = false;

            ConfigurationSection windowsAuthenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", applicationPath);
            windowsAuthenticationSection["enabled"] = true;
            ConfigurationElementCollection providersCollection = windowsAuthenticationSection.GetCollection("providers");
            // The "clear" element comes first so that inherited providers are dropped; Negotiate
            // is then listed before NTLM, and IIS offers providers in list order.
            AddElementToCollection(providersCollection, "clear", null, null);
            AddElementToCollection(providersCollection, "add", "value", "Negotiate");
            AddElementToCollection(providersCollection, "add", "value", "NTLM");
        }

        /// <summary>
        /// Configures the application pool and assigns it to the virtual application
        /// </summary>
        private static void SetAppPool(ServerManager iisManager, string siteName, string virtualPath, bool configure)
        {
            // The pool is created or adjusted before the site lookup, so it exists even when this
            // method then throws for a missing site or application; none of this is committed
            // here.
            CreateAppPool(iisManager, AlvovioTaskServerAppPool, configure);

            Site site = iisManager.Sites[siteName];
            if (site == null)
            {
                throw new InvalidOperationException("Unable to set application pool, web site missing: '" + siteName + "'");
            }
            Microsoft.Web.Administration.Application app = site.Applications[virtualPath];
            if (app == null)
            {
                throw new InvalidOperationException("Unable to set application pool, web application missing: '" + virtualPath + "' on site '" + siteName + "'");
            }

            // Change virtual folder application pool
            app.ApplicationPoolName = AlvovioTaskServerAppPool;
        }


        /// <summary>
        /// A newly added pool is always configured, while an existing one is configured only when
        /// configure is true. The four settings are written only if at least one differs from its
        /// target, and then all four are written together. For example, the remote "/Brareza" call
        /// passes false, so an existing pool keeps whatever runtime version it has.
        /// </summary>
        private static void CreateAppPool(ServerManager iisManager, string name, bool configure)
        {
            ApplicationPool apl = iisManager.ApplicationPools[name];

            bool aplExists = (apl != null);

            if (!aplExists)
            {
                apl = iisManager.ApplicationPools.Add(name);
            }
            else
            {
                SellarixLog.ReportInformational("The Application Pool '" + name + "' already exists.");
            }

            if (!aplExists || configure)
            {
                const string managedFrameworkVer = "v4.0";

                if (apl.ManagedRuntimeVersion != managedFrameworkVer ||
                    apl.AutoStart == false ||
                    apl.ManagedPipelineMode != ManagedPipelineMode.Integrated ||
                    apl.Enable32BitAppOnWin64 != false)
                {
                    SellarixLog.ReportInformational("Changing the Application Pool '" + name + "' settings: framework=" + managedFrameworkVer +
                                                ", auto start=Yes, pipeline mode=Integrated, 32 bit apps=No");

                    apl.ManagedRuntimeVersion = managedFrameworkVer;
                    apl.AutoStart = true;
                    apl.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    apl.Enable32BitAppOnWin64 = false;
                }
            }
        }

        /// <summary>
        /// Appends a new element to the end of the collection, so the order of calls is the order
        /// in the configuration. The attribute is set only when both its name and its value are
        /// non-empty, which is how "clear" is added with no attributes.
        /// </summary>
        private static void AddElementToCollection(ConfigurationElementCollection collection, string elementName, string elementAttributeName, string elementAttributeValue)
        {
            ConfigurationElement element = collection.CreateElement(elementName);
            if (!string.IsNullOrEmpty(elementAttributeName) && !string.IsNullOrEmpty(elementAttributeValue))
            {
                element[elementAttributeName] = elementAttributeValue;
            }
            collection.Add(element);
        }

        /// <summary>
        /// Resolves an IIS site name in up to three steps. An empty registry path returns the first
        /// site. Otherwise it tries the site ID parsed from the path, then the first site that
        /// already has the given application, and finally the first site again.
        /// </summary>
        private static string GetSiteName(string WebSite, string taskServerVirtualApplication)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                SiteCollection webSites = iisManager.Sites;
                if (string.IsNullOrEmpty(WebSite))
                {
                    return webSites[0].Name;
                }
                // It's IIS://LocalHost/W3SVC/1/Root, We need to parse the ID out
                int startIndexSite;
                int endIndexSite;
                try
                {
                    string constPath = "IIS://LocalHost/W3SVC/";
                    startIndexSite = constPath.Length;
                    endIndexSite = WebSite.IndexOf("/root", startIndexSite, StringComparison.InvariantCultureIgnoreCase) - startIndexSite;
                    // A missing "/root" makes the length negative, so Substring throws; that, a
                    // non-numeric ID or an ID with no matching site all fall through the empty
                    // catch to the application search.
                    int siteId = Int32.Parse(WebSite.Substring(startIndexSite, endIndexSite));

                    //Now find the site with the correct id
                    return webSites.First(site => site.Id == siteId).Name;
                }
                catch{}
                // If we couldn't find it by ID, let's find the site that has the appropriate Application on it.  That will be 'ours'
                // If we can't find it there, we'll take the first one in the list.
                Site siteWithApplication = webSites.FirstOrDefault(site => site.Applications[taskServerVirtualApplication] != null);
                if (siteWithApplication != null)
                {
                    return siteWithApplication.Name;
                }
                // There's nothing guarenteed to be there, but if we got to this point, 
                //    we failed all our logic to get the correct name, so we'll take the first site available.
                return webSites[0].Name;
            }
        }

        /// <summary>
        /// Collects the port of the first "http" binding and the first "https" binding, logging any
        /// further ones. The protocol comparison is ordinal and case-sensitive. Any failure,
        /// including a missing site, is logged and returns the ports found so far, leaving unfound
        /// ports without a value.
        /// </summary>
        internal static WebPorts ReadPortsFromSite(string webSite)
        {
            WebPorts res = new WebPorts();
            try
            {
                using (ServerManager iisManager = new ServerManager())
                {
                    foreach (Binding binding in iisManager.Sites[webSite].Bindings)
                    {
                        if (binding.Protocol.Equals("http"))
                        {
                            if (!res.HttpPort.HasValue)
                            {
                                res.HttpPort = binding.EndPoint.Port;
                            }
                            else
                            {
                                SellarixLog.ReportInformational("Task Server Site has more than one http port, only the first one will be used.");
                            }
                        }
                        else if (binding.Protocol.Equals("https"))
                        {
                            if (!res.HttpsPort.HasValue)
                            {
                                res.HttpsPort = binding.EndPoint.Port;
                            }
                            else
                            {
                                SellarixLog.ReportInformational("Task Server Site has more than one https port, only the first one will be used.");
                            }
                        }
                    }
                }
                SellarixLog.ReportTraceWithSource("Task server ports", "Task server site ports " + res);
            }
            catch (Exception ex)
            {
                SellarixLog.ReportExceptionWithSource("Task server ports", ex, "Can't find the task server port numbers.");
            }
            return res;
        }
    }
}
