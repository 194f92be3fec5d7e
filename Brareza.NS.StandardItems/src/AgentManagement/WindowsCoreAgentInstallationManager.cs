/*
 * Pushes the core agent to Windows machines and discovers single machines by name.
 * DiscoverResource hands a host name to DiscoverMachines and returns the resource guid it finds.
 * PushResources builds a table of targets keyed by guid or by name. It fills a
 * CoreAgentInstallParameters from either an XML settings string or the domain discovery policy,
 * resolves admin credentials, and passes everything to ClientPushMgr. The static parsing helpers
 * all write into the same parameter object, so the order they run in decides which value wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using Brareza.NS.Discovery;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.AgentSettings;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;
using Impersonate = Brareza.NS.Utilities.Impersonate;

namespace Brareza.NS.StandardItems.AgentManagement
{
    [Guid("4C37D3C6-E754-44b4-83FB-33C9679096F4")]
    public class WindowsCoreAgentInstallationManager : CoreAgentInstallationManager
    {
        /// <summary>
        /// Identifies the DomainDiscoveryItem that PushResources loads for default install options
        /// and the encrypted admin account password.
        /// </summary>
        private static readonly Guid discoverPolicyGuid = new Guid("{F1A08C61-4F14-4c0f-9E57-EB79D43F1334}");

        /// <summary>
        /// Discovers the specified resource. 
        /// </summary>
        /// <param name="resourceIdentifier">The resource identifier.</param>
        public override Guid DiscoverResource(string resourceIdentifier)
        {
            if (string.IsNullOrEmpty(resourceIdentifier))
                throw new ArgumentException("resourceIdentifier must not be null or empty.");

            try
            {
                DiscoverMachines dm = new DiscoverMachines();
                // Passes the identifier with the label "manual"; the returned info carries the
                // resource guid of the machine.
                DiscoveredMachineInfo machineResoureInfo = dm.DiscoverComputerToDB(resourceIdentifier, "manual");

                // An empty guid means the machine was not found, and is reported as a failure
                // rather than returned.
                if (machineResoureInfo.ResourceGuid == Guid.Empty)
                {
                    throw new BrireRenException("Failed to discover the specified resource.");
                }

                return machineResoureInfo.ResourceGuid;
            }
            catch (BrireRenException)
            {
                // BrireRenException is rethrown unchanged so the empty-guid failure is not wrapped a
                // second time by the general handler below.
                throw;
            }
            catch(Exception jnne)
            {
                // Any other exception is wrapped, keeping the original as the inner exception.
                throw new BrireRenException("Exception during discovery, discovery failed.", jnne);
            }
        }

        /// <summary>
        /// Pushes the resources.
        /// </summary>
        /// <param name="resources">The resources.</param>
        /// <param name="settings">The settings.</param>
        public override void PushResources(IEnumerable<KeyValuePair<Guid, string>> resources, string settings)
        {
            // Only null is rejected here; an empty sequence still goes on to build settings and
            // call the push manager with an empty table.
            if (resources == null)
                throw new ArgumentNullException("Resources argument must not be null.");

            // Create a hashtable to send to the push mgr
            Hashtable htResourcesToPush = new Hashtable();

            // Hashtable.Add throws ArgumentException on a duplicate key, so two entries with the
            // same guid, or two unresolved entries with the same name, stop the push. Example: an
            // entry with an empty guid and value "pc01" is stored under the key "pc01" with the
            // value "pc01".
            foreach (KeyValuePair<Guid, string> resource in resources)
            {
                // If the guid is empty, the resource wasn't found in the db, 
                // so hash the host/dns name to it's name so it can be discovered.
                if (resource.Key != Guid.Empty)
                    htResourcesToPush.Add(resource.Key.ToString(), resource.Value);
                else
                    htResourcesToPush.Add(resource.Value, resource.Value);
            }

            // Starts from this server's host name and base URL; an alternative notification server
            // in the settings or the policy overwrites both later.
            CoreAgentInstallParameters clientInstallSettings = new CoreAgentInstallParameters();
            clientInstallSettings.HostName = Server.HostName;
            clientInstallSettings.BaseUrl = Server.BaseBrarezaUrl;

            // The policy is loaded even when settings are supplied, because the DefaultPassword
            // attribute still reads the stored password from it.
            DomainDiscoveryItem domainDiscPolicy = (DomainDiscoveryItem)Item.GetItem(discoverPolicyGuid);

            bool useAdminAccount = false;
            string adminAccountUserName = string.Empty;
            string adminAccountPassword = string.Empty;
            if (settings != null)
            {
                using (StringReader xmlReader = new StringReader(settings))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTDs are refused and external references are not resolved while parsing the
                    // settings string.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    XPathDocument docNav = new XPathDocument(XmlReader.Create(xmlReader, readerSettings));
                    XPathNavigator navigator = docNav.CreateNavigator();
                    //This puts us at the root
                    navigator.MoveToFirstChild();

                    // Only attributes that are present and non-empty on the root element change
                    // the parameters; absent ones keep the CoreAgentInstallParameters defaults,
                    // not the policy values.
                    ParseInstallParams(clientInstallSettings, navigator);

                    // ValueAsBoolean accepts the XML schema forms true, false, 1 and 0; any other
                    // text throws FormatException.
                    XPathNavigator additionalParametersNavigator = navigator.SelectSingleNode("@AdminAccount");
                    if (additionalParametersNavigator != null &&
                        !string.IsNullOrEmpty(additionalParametersNavigator.Value))
                    {
                        useAdminAccount = additionalParametersNavigator.ValueAsBoolean;
                    }

                    additionalParametersNavigator = navigator.SelectSingleNode("@Username");
                    if (additionalParametersNavigator != null &&
                        !string.IsNullOrEmpty(additionalParametersNavigator.Value))
                    {
                        adminAccountUserName = additionalParametersNavigator.Value;
                    }

                    additionalParametersNavigator = navigator.SelectSingleNode("@Password");
                    if (additionalParametersNavigator != null &&
                        !string.IsNullOrEmpty(additionalParametersNavigator.Value))
                    {
                        adminAccountPassword = additionalParametersNavigator.Value;
                    }

                    // When DefaultPassword is true, the policy's stored password replaces any
                    // Password attribute, because this check runs after it.
                    additionalParametersNavigator = navigator.SelectSingleNode("@DefaultPassword");
                    if (additionalParametersNavigator != null &&
                        !string.IsNullOrEmpty(additionalParametersNavigator.Value))
                    {
                        if (additionalParametersNavigator.ValueAsBoolean)
                        {
                            adminAccountPassword = RetrieveDefaultPassword(domainDiscPolicy, adminAccountPassword);
                        }
                    }
                }
            }
            else
            {
                // Without settings, every install option and the admin account come from the
                // discovery policy.
                SetDefaultInstallParams(clientInstallSettings, domainDiscPolicy);

                useAdminAccount = domainDiscPolicy.UseAdminAccount;
                adminAccountUserName = domainDiscPolicy.AdminAccountUserName;
                // The stored password is decrypted only when the policy names an account;
                // otherwise the password stays empty.
                if (!string.IsNullOrEmpty(adminAccountUserName))
                {
                    adminAccountPassword = RetrieveDefaultPassword(domainDiscPolicy, adminAccountPassword);
                }
            }
            
            // The parameter list is taken only after all overrides are applied, so it reflects the
            // final values.
            ArrayList installParametersArrayList = clientInstallSettings.ParameterArray;

            ClientPushMgr pushmgr = new ClientPushMgr();
            pushmgr.AsyncPushAgent(htResourcesToPush, installParametersArrayList, useAdminAccount, adminAccountUserName, adminAccountPassword);
        }

        /// <summary>
        /// Copies the policy's display, proxy, package server and architecture options, then
        /// applies the optional path, the extra arguments and the alternative server in that order.
        /// </summary>
        private static void SetDefaultInstallParams(CoreAgentInstallParameters agentInstParam, DomainDiscoveryItem domainDiscPolicy)
        {
            agentInstParam.ShowStartMenu = domainDiscPolicy.ShowOnStartMenu;
            agentInstParam.ShowTrayIcon = domainDiscPolicy.ShowTrayIcon;
            agentInstParam.UseWebProxy = domainDiscPolicy.UsePreconfig;
            agentInstParam.ShowAddRemove = domainDiscPolicy.ShowAddRemove;
            agentInstParam.UseClosestPackageServer = domainDiscPolicy.DownloadFromClosestPackageServer;
            agentInstParam.Force32bitInstall = domainDiscPolicy.Force32bitInstall;

            if (domainDiscPolicy.UsePath)
                agentInstParam.InstallationPath = domainDiscPolicy.InstallPath;
            // Extra arguments are parsed on every call, independent of any flag.
            ParseExtraParams(agentInstParam, domainDiscPolicy.AdditionalParams);

            // The alternative server replaces the host name and base URL that were set from this
            // server.
            if (domainDiscPolicy.UseAltrnativeServer)
                ParseAltNotServer(agentInstParam, domainDiscPolicy.AltrnativeServer);
        }

        /// <summary>
        /// Reads optional attributes from the settings root; AltNotServer is applied first and
        /// AdditionalParams last, and AdditionalParams may also switch on diagnostics registration.
        /// </summary>
        private static void ParseInstallParams(CoreAgentInstallParameters agentInstParam, XPathNavigator nav)
        {
			XPathNavigator

            result = nav.SelectSingleNode("@AltNotServer");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                string settingsValue = result.Value;
                // Throws ArgumentException if the value has no scheme separator.
                ParseAltNotServer(agentInstParam, settingsValue);
            }

            result = nav.SelectSingleNode("@Proxy");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.UseWebProxy = result.ValueAsBoolean;
            }

            result = nav.SelectSingleNode("@AddRemove");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.ShowAddRemove = result.ValueAsBoolean;
            }

            result = nav.SelectSingleNode("@StartMenu");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.ShowStartMenu = result.ValueAsBoolean;
            }

            result = nav.SelectSingleNode("@TrayIcon");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.ShowTrayIcon = result.ValueAsBoolean;
            }

            result = nav.SelectSingleNode("@ClosestPS");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.UseClosestPackageServer = result.ValueAsBoolean;
            }

            result = nav.SelectSingleNode("@InstallPath");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                agentInstParam.InstallationPath = result.Value;
            }

            result = nav.SelectSingleNode("@AdditionalParams");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                ParseExtraParams(agentInstParam, result.Value);
            }
        }

        /// <summary>
        /// Decrypts the policy's base64 admin password with the NS.ClientCredentials symmetric key
        /// while impersonating the service account; the incoming password argument is overwritten
        /// and plays no part in the result.
        /// </summary>
        private static string RetrieveDefaultPassword(DomainDiscoveryItem domainDiscPolicy, string password)
        {
            using (Impersonate.ImpersonateAsSvc())
            {
                using (
                    SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKey("NS.ClientCredentials")
                    )
                {
                    password =
                        BasicCrypto.DecryptStringFromBase64String(domainDiscPolicy.AdminAccountPassword,
                                                                  keyInfo);
                }
            }
            return password;
        }

        private static void ParseAltNotServer(CoreAgentInstallParameters agentInstParam, string value)
        {
            //URL is in the form http://hostname/Brareza
            //Parse to get the base url and the hostname
            if (value.IndexOf("://") == -1)
                throw new ArgumentException("Specified settings are invalid.");

            agentInstParam.BaseUrl = value + "/Brareza/";
            agentInstParam.HostName = value.Substring(value.IndexOf("://") + 3);
        }

        /// <summary>
        /// Splits on single spaces and removes the diagnostics and logging switches in either dash
        /// or slash form, ignoring case, setting RegisterDiagnostics when one is found. Example: "a
        /// /Logging b" gives ExtraParameters " a b" with a leading space, and consecutive spaces
        /// leave empty tokens that are kept.
        /// </summary>
        private static void ParseExtraParams(CoreAgentInstallParameters agentInstParam, string value)
        {
            //
            // this parsing code is a workaround to provide the ability for an 
            //     end user to set the log level on the agent before it is installed
            //     

            string sExtraParams = string.Empty;
            string[] aParamsList = value.Split(' ');
            foreach (string parameter in aParamsList)
            {
                if (parameter.ToLower() == @"-diagnostics" ||
                    parameter.ToLower() == @"/diagnostics" ||
                    parameter.ToLower() == @"-logging" ||
                    parameter.ToLower() == @"/logging")
                {
                    agentInstParam.RegisterDiagnostics = true;
                }
                else
                {
                    sExtraParams = sExtraParams + @" " + parameter;
                }
            }

            // ExtraParameters is always replaced, so arguments from an earlier call are discarded,
            // though RegisterDiagnostics stays true once set.
            agentInstParam.ExtraParameters = sExtraParams;
        }
    }
}
