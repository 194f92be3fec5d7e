/*
 * Keeps a local copy of a solution catalog XML file and reconciles it with what is installed on
 * this server. The connection settings live under one HKLM registry key and are read fresh on
 * every property access: source path or URL, alternate CD path, credentials and timeout. On
 * schedule, GetSolutionCenterXml downloads the best locale variant of SolutionCenter.xml and its
 * DTD into the install directory. It converts a version 1 document through XSLT and loads the
 * result into a cached XmlDocument whose GUIDs are normalized to upper-case braced form.
 * ParseSolutionCenter then matches packages against database tables and Windows Installer, writes
 * one row per package into SolutionCenterUpdate, and saves the annotated document as
 * SolutionCenterData.xml.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.Sql;
using System.Xml.Xsl;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Reflection;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using System.Xml.Serialization;
using System.Globalization;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Exceptions = Brareza.NS.Exceptions;
using Brareza.NS.Threading;
using Brareza.NS.ContextManagement;
using Brareza.Interop;

namespace Brareza.NS.StandardItems
{
    /// <summary>
    /// A schedulable item whose OnSchedule runs the whole download-and-parse cycle; Init runs the
    /// same cycle on demand but reuses an existing local data file instead of downloading again.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Guid("631CAD05-1D30-4666-A38C-7CC0959384B6")]
    [Obsolete("Solution Center has been replaced by Alvovio Installation Manager.")]
    public class SolnCenterConfigSchedule : Item, IItemScheduling
    {

        //registry keys
        public const string NS_BASE_REG_KEY = @"Software\Brareza\eXpress\Notification Server";
        public const string SOLUTION_CENTER_KEY = "SolutionCenter";
        public const string SOLUTION_CENTER_CD_KEY = "SolutionCenterCD";
        public const string SOLUTION_CENTER_USE_APP_CRED = "SolutionCenterAppCredentials";
        public const string SOLUTION_CENTER_USER_KEY = "SolutionCenterUser";
        public const string SOLUTION_CENTER_DOWNLOAD_TIMEOUT_KEY = "SolutionCenterDownloadTimeout";
        public const string SOLUTION_CENTER_USER_PASSWORD_KEY = "SolutionCenterPwd";
        [Obsolete("Solution center now uses the NS global proxy server settings")]
        public const string PROXY_SERVER_KEY = "ProxyServer";
        /// <summary>
        /// Sentinel stored as the source path. When SolutionPath equals it exactly, SCSrcPath reads
        /// SolutionCDPath instead, and the SolutionPath setter stores it without adding a trailing
        /// separator.
        /// </summary>
        public const string SOLUTION_CD_CONST = "%CD%";

        public const string DEFAULT_SOLUTION_CENTER = @"http://catalog.example/Solutions/6_0/";
        public const string SOLUTION_CENTER_FILE_DATA = "SolutionCenterData.xml";

        public string solutionCenterPath = string.Empty;
        /// <summary>
        /// Set by GetSolutionCenterXml to the last source (the unsuffixed SolutionCenter.xml
        /// location) and the local destination; the error logged when no variant exists quotes
        /// strSource.
        /// </summary>
        public string strSource = string.Empty;
        public string strDestination = string.Empty;

        //loaded from SC xml Source
        private XmlDocument m_SolutionCenterDoc = null;

        public SolnCenterConfigSchedule()
            : base()
        {
        }

        /// <summary>
        /// Settings are kept in the registry, not in the item XML, so serialization adds nothing
        /// beyond the base item.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
        }

        #region Registry Settings Properties
        private string SCDestDir
        {
            get
            {
                // Adds a separator only when InstallPath lacks one: both C:\NS and C:\NS\ give
                // C:\NS\Include\xml6. Every local catalog file below sits in this directory.
                string installpath = (string)Core.Settings["InstallPath"];
                if (installpath.EndsWith("\\"))
                    return installpath + "Include\\xml6";
                else
                    return installpath + "\\Include\\xml6";
            }
        }

        private string SCDestFile
        {
            get
            {
                // Destination of the downloaded catalog; OldDocumentConvert may overwrite it with
                // the converted form, and LoadDocument reads it.
                return SCDestDir + "\\SolutionCenter.xml";
            }
        }

        private string SCOriginalFile
        {
            get
            {
                // Receives the untransformed version 1 document after OldDocumentConvert rewrites
                // SCDestFile.
                return SCDestDir + "\\OriginalDownload.xml";
            }
        }

        public string SCDataFile
        {
            get
            {
                // Output of ParseSolutionCenter; whether this file exists is what LocalSCAvailable
                // and Init treat as having a local catalog.
                return SCDestDir + "\\SolutionCenterData.xml";
            }
        }

        private string SCDtdDestFile
        {
            get
            {
                return SCDestDir + "\\SolutionCenter.dtd";
            }
        }

        private string SCSrcPath
        {
            get
            {
                string strPath = string.Empty;
                // Exact, case-sensitive comparison with the %CD% sentinel; any other value,
                // including an empty one, is used as the source directly.
                if (SolutionPath.Equals(SOLUTION_CD_CONST))
                {
                    strPath = SolutionCDPath;
                }
                else
                {
                    strPath = SolutionPath;
                }
                return strPath;
            }
        }

        public string SolutionCDPath
        {
            get
            {
                string solutionCenterPath = string.Empty;
                // Reads without impersonation. A missing key is logged and yields an empty string,
                // and a missing value yields the empty default.
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        object oKey = baseKey.GetValue(SOLUTION_CENTER_CD_KEY, string.Empty);
                        if (oKey != null)
                            solutionCenterPath = oKey.ToString();

                    }
                    else
                        EventLog.ReportError(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }
                return solutionCenterPath;
            }

            set
            {
                // Writes happen inside the scope returned by Impersonate.ImpersonateAsSvc, which
                // is disposed only after the registry key is closed; every setter in this region
                // follows the same pattern.
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                            baseKey.SetValue(SOLUTION_CENTER_CD_KEY, value);
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}", NS_BASE_REG_KEY));
                    }
                }
            }
        }

        public string SolutionPath
        {
            get
            {
                string solutionCenterPath = string.Empty;
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        // When the value is absent, the built-in default catalog address is
                        // returned, so an unconfigured server still has a source to try.
                        object oKey = baseKey.GetValue(SOLUTION_CENTER_KEY, DEFAULT_SOLUTION_CENTER);
                        if (oKey != null)
                            solutionCenterPath = oKey.ToString();

                    }
                    else
                        EventLog.ReportError(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }
                return solutionCenterPath;
            }

            set
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                        {
                            string v = value;
                            if (v.ToLower().StartsWith("http:") || v.ToLower().StartsWith("ftp:"))
                            {
                                if (!v.EndsWith("/"))
                                    v = v + "/";
                            }
                            else if (v != SolnCenterConfigSchedule.SOLUTION_CD_CONST)
                            {
                                if (!v.EndsWith("\\"))
                                    v = v + "\\";
                            }
                            baseKey.SetValue(SOLUTION_CENTER_KEY, v);
                        }
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}", NS_BASE_REG_KEY));
                    }
                }
            }
        }

        public bool SolutionUseAppCreds
        {
            get
            {
                bool bUseAppCreds = false;
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        object objUseAppCreds = baseKey.GetValue(SOLUTION_CENTER_USE_APP_CRED);
                        // The value must be a DWORD. A value of 1 means the application's own
                        // identity is used for downloads, with no user or password. Any other
                        // number, or a missing value, means the stored user is used.
                        if (objUseAppCreds != null)
                            bUseAppCreds = ((int)objUseAppCreds) == 1 ? true : false;
                        else
                            EventLog.ReportVerbose(string.Format(@"Registry key does not exist HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USE_APP_CRED));

                    }
                    else
                        EventLog.ReportWarning(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }
                return bUseAppCreds;
            }

            set
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                        {
                            // Stored as 1 or 0 so that the getter's comparison with 1 reads it
                            // back unchanged.
                            int bUseAppCreds = value == true ? 1 : 0;
                            baseKey.SetValue(SOLUTION_CENTER_USE_APP_CRED, bUseAppCreds);
                        }
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USER_KEY));
                    }
                }
            }
        }

        public string SolutionUser
        {
            get
            {
                string solutionUser = string.Empty;
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        object oUser = baseKey.GetValue(SOLUTION_CENTER_USER_KEY);
                        if (oUser != null)
                            solutionUser = oUser.ToString();
                        else
                            EventLog.ReportVerbose(string.Format(@"Registry key does not exist HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USER_KEY));

                    }
                    else
                        EventLog.ReportWarning(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }
                return solutionUser;
            }

            set
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                        {
                            // An empty or null user deletes the value instead of storing an empty
                            // string; passing false makes DeleteValue not throw if the value is
                            // already gone.
                            if (!String.IsNullOrEmpty(value))
                            {
                                baseKey.SetValue(SOLUTION_CENTER_USER_KEY, value);
                            }
                            else
                            {
                                baseKey.DeleteValue(SOLUTION_CENTER_USER_KEY, false);
                            }
                        }
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USER_KEY));
                    }
                }
            }
        }

        public string SolutionUserPassword
        {
            get
            {
                string solutionUserPassword = string.Empty;
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        object oPassword = baseKey.GetValue(SOLUTION_CENTER_USER_PASSWORD_KEY);
                        if (oPassword != null)
                            solutionUserPassword = oPassword.ToString();
                        else
                            EventLog.ReportVerbose(string.Format(@"Registry key does not exist HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USER_PASSWORD_KEY));

                    }
                    else
                        EventLog.ReportError(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }

                // The stored text is Base64 ciphertext produced by the setter. Decryption is given
                // both the current key name and a legacy key name, and an empty stored value skips
                // decryption and returns an empty string.
                if (solutionUserPassword.Length > 0)
                {
                    bool wasPlaintext;
                    solutionUserPassword = BasicCrypto.DecryptStringFromBase64String(solutionUserPassword, "NS.SolutionCenter", "NS.SolutionCenter.Legacy", out wasPlaintext);
                }
                return solutionUserPassword;
            }

            set
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                        {
                            if (!String.IsNullOrEmpty(value))
                            {
                                // The plain password is encrypted with the symmetric key named
                                // NS.SolutionCenter and written as Base64; the key info object is
                                // disposed right after encryption.
                                using (Security.Cryptography.SymmetricKeyInfo info = Security.Cryptography.SymmetricKeyManager.GetKey("NS.SolutionCenter", Security.Cryptography.SymmetricKeyTemplate.Default))
                                {
                                    string scramble = BasicCrypto.EncryptToBase64String(value, info);
                                    baseKey.SetValue(SOLUTION_CENTER_USER_PASSWORD_KEY, scramble);  
                                }
                            }
                            else
                            {
                                baseKey.DeleteValue(SOLUTION_CENTER_USER_PASSWORD_KEY, false);
                            }
                        }
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_USER_KEY));
                    }
                }
            }
        }

        public int SolutionDownloadTimeout
        {
            get
            {
                // Returns -1 when the value is missing or not a DWORD. The number is passed
                // unchanged to DownloadFile.Timeout by every download and existence check in this
                // class.
                int timeout = -1;
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY))
                {
                    if (baseKey != null)
                    {
                        object dwordvalue = baseKey.GetValue(SOLUTION_CENTER_DOWNLOAD_TIMEOUT_KEY);
                        if (dwordvalue != null && dwordvalue is int)
                            timeout = (int)dwordvalue;
                        else
                            EventLog.ReportVerbose(string.Format(@"Registry key does not exist HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_DOWNLOAD_TIMEOUT_KEY));

                    }
                    else
                        EventLog.ReportError(string.Format(@"Failed reading registry key HKLM:{0}", NS_BASE_REG_KEY));
                }
                return timeout;
            }

            set
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(NS_BASE_REG_KEY, true))
                    {
                        if (baseKey != null)
                        {
                            baseKey.SetValue(SOLUTION_CENTER_DOWNLOAD_TIMEOUT_KEY, value);
                        }
                        else
                            EventLog.ReportError(string.Format(@"Failed writing registry key HKLM:{0}\{1}", NS_BASE_REG_KEY, SOLUTION_CENTER_DOWNLOAD_TIMEOUT_KEY));
                    }
                }
            }
        }
        #endregion

        private XmlDocument SCDocument
        {
            get
            {
                // Lazy load on first use. If the file is missing, the cache stays null, so every
                // later access retries LoadDocument and logs the missing file again.
                if (m_SolutionCenterDoc == null)
                    LoadDocument();
                return m_SolutionCenterDoc;
            }
        }

        public int SCVersion
        {
            get
            {
                XmlElement documentElement = null;
                if (SCDocument != null)
                    documentElement = SCDocument.DocumentElement;
                else
                    EventLog.ReportError("SolnCenterConfigSchedule: SCDocument was null");
                if (documentElement != null)
                {
                    // SOLUTION_CENTER_KEY doubles as the root element name. Root SolutionCenter
                    // with a version attribute gives 1, root solutionCenter with a dtdVersion
                    // attribute gives 2, and anything else, or no document, gives 0.
                    if (documentElement.Name.Equals(SOLUTION_CENTER_KEY) && documentElement.HasAttribute("version"))
                    {
                        return 1;
                    }
                    if (documentElement.Name.Equals("solutionCenter") && documentElement.HasAttribute("dtdVersion"))
                    {
                        return 2;
                    }
                }
                return 0;
            }
        }

        public bool SCAvailable
        {
            get
            {
                // Mirrors the credential choice used for downloads; with application credentials,
                // empty strings make CheckSCLocation build a DownloadFile without a user.
                if (!SolutionUseAppCreds)
                    return CheckSCLocation(SCSrcPath, SolutionUser, SolutionUserPassword);
                else
                    return CheckSCLocation(SCSrcPath, string.Empty, string.Empty);
            }
        }

        public bool LocalSCAvailable
        {
            get
            {
                // Checks the parsed output file, not the raw download, so a catalog that was
                // downloaded but never parsed does not count as available.
                return File.Exists(SCDataFile);
            }
        }

        public override void OnSchedule(string identifier)
        {
            base.OnSchedule(identifier);
            // Errors are not caught here; the BrireRenException thrown by GetSolutionCenterXml
            // propagates to the scheduler.
            GetSolutionCenterXml();
        }

        /// <summary>
        /// Populate the solution center XML (this will download and populate the data table ) (throws BrireRenException on error
        /// </summary>
        public void GetSolutionCenterXml()
        {
            try
            {
                DownloadFile downloader;
                string scDestDir = this.SCDestDir;
                string strDtdSource = string.Empty;
                // The destination directory is created on demand, because DownloadFile writes
                // straight into it.
                if (!Directory.Exists(scDestDir))
                    Directory.CreateDirectory(scDestDir);

                strDestination = SCDestFile;
                // strSource and strDtdSource start from the same base and receive parallel
                // suffixes, so the DTD is always looked for next to the XML.
                strSource = this.SCSrcPath.Trim();
                strDtdSource = this.SCSrcPath.Trim();


                // An empty source path skips everything silently: there is no download, no parse
                // and no error log.
                if (strSource.Length > 0)
                {
                    if (strSource.ToLower().StartsWith("ftp:") || strSource.ToLower().StartsWith("http:"))
                    {
                        if (!strSource.EndsWith("/"))
                        {
                            strSource += "/SolutionCenter.xml";
                            strDtdSource += "/SolutionCenter.dtd";
                        }
                        else
                        {
                            strSource += "SolutionCenter.xml";
                            strDtdSource += "SolutionCenter.dtd";
                        }
                    }
                    else
                    {
                        if (strSource.EndsWith("\\"))
                        {
                            strSource += "SolutionCenter.xml";
                            strDtdSource += "SolutionCenter.dtd";
                        }
                        else
                        {
                            strSource += "\\SolutionCenter.xml";
                            strDtdSource += "\\SolutionCenter.dtd";
                        }
                    }

                    string[] localeTags = GetLocaleTags();
                    string actualSource = string.Empty;
                    bool fileExists = false;
                    // Tags are tried in priority order. With culture en-US, the insert before the
                    // last four characters (.xml) tries SolutionCenter_en-US.xml, then
                    // SolutionCenter_en.xml, then plain SolutionCenter.xml.
                    foreach (string tag in localeTags)
                    {
                        if (!string.IsNullOrEmpty(tag))
                            actualSource = strSource.Insert(strSource.Length - 4, "_" + tag);
                        else
                            actualSource = strSource;
                        EventLog.ReportVerbose("SC Source file, trying " + actualSource);
                        // Explicit credentials are used only when application credentials are off
                        // and a user is stored; otherwise the downloader runs under the current
                        // identity.
                        if (!SolutionUseAppCreds && !String.IsNullOrEmpty(SolutionUser))
                            downloader = new DownloadFile(actualSource, strDestination, SolutionUser, SolutionUserPassword);
                        else
                            downloader = new DownloadFile(actualSource, strDestination);
                        downloader.Timeout = SolutionDownloadTimeout;
                        downloader.WebProxyServer = Core.GetDefaultProxy();
                        // The first variant that exists is downloaded over SCDestFile and the loop
                        // stops, so a more specific locale wins over the generic file. If none
                        // exists, fileExists stays false and any earlier SCDestFile is left
                        // untouched.
                        if (downloader.Exists())
                        {
                            //file.copy seems to fail on compressed network folders
                            //so replace it with download file...
                            downloader.Get();
                            fileExists = true;
                            break;
                        }
                    }


                    // The DTD has no locale variants and is fetched whether or not an XML variant
                    // was found; if it is missing, nothing is logged.
                    if (!SolutionUseAppCreds && SolutionUser != null && SolutionUser != string.Empty)
                        downloader = new DownloadFile(strDtdSource, SCDtdDestFile, this.SolutionUser, this.SolutionUserPassword);
                    else
                        downloader = new DownloadFile(strDtdSource, SCDtdDestFile);

                    downloader.Timeout = SolutionDownloadTimeout;
                    downloader.WebProxyServer = Core.GetDefaultProxy();
                    if (downloader.Exists())
                        //file.copy seems to fail on compressed network folders
                        //so replace it with download file...
                        downloader.Get();

                    //parse the new solution center
                    if (fileExists)
                    {
                        // Order matters. The conversion rewrites SCDestFile on disk, then
                        // LoadDocument rereads it and replaces the cached document, and
                        // ParseSolutionCenter annotates that fresh copy.
                        OldDocumentConvert();
                        LoadDocument();
                        ParseSolutionCenter();
                    }
                    else
                    {
                        // The error names the configured user when there is one, otherwise the
                        // Windows identity the process is running under, which is disposed
                        // afterwards.
                        if (SolutionUser != null && SolutionUser != string.Empty)
                            EventLog.ReportError("File " + strSource + " did not exist for user " + SolutionUser);
                        else
                        {
                            WindowsIdentity callingUserId = WindowsIdentity.GetCurrent();
                            try
                            {
                                String callingUser = callingUserId.Name;
                                EventLog.ReportError("File " + strSource + " did not exist for user " + callingUser);
                            }
                            finally
                            {
                                if (callingUserId != null)
                                    callingUserId.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including those raised while parsing, is logged with the full
                // exception text and rethrown as BrireRenException carrying only the message.
                EventLog.ReportError(String.Format("An unexpected exception has occured (Exception: {0})", e.ToString()), MethodInfo.GetCurrentMethod().ReflectedType.FullName);
                throw new BrireRenException(e.Message);
            }
        }

        /// <summary>
        /// Checks whether the solutionCenter.xml file exists at the path given
        /// </summary>
        /// <param name="url">location of the solutionCenter.xml file</param>
        /// <returns></returns>
        public bool CheckSCLocation(string url, string userId, string password)
        {
            string actualSource = string.Empty;

            // Builds the location exactly as GetSolutionCenterXml does and probes the same locale
            // variants. An empty url returns false without any probe.
            if (url.Length > 0)
            {
                if (url.ToLower().StartsWith("ftp:") || url.ToLower().StartsWith("http:"))
                {
                    if (!url.EndsWith("/"))
                        actualSource = url + "/SolutionCenter.xml";
                    else
                        actualSource = url + "SolutionCenter.xml";
                }
                else
                {
                    if (url.EndsWith("\\"))
                    {
                        actualSource = url + "SolutionCenter.xml";
                    }
                    else
                    {
                        actualSource = url + "\\SolutionCenter.xml";
                    }
                }

                string[] localeTags = GetLocaleTags();
                string testSource = string.Empty;
                foreach (string tag in localeTags)
                {
                    if (!string.IsNullOrEmpty(tag))
                        testSource = actualSource.Insert(actualSource.Length - 4, "_" + tag);
                    else
                        testSource = actualSource;
                    DownloadFile file = null;
                    if (!string.IsNullOrEmpty(userId))
                    {
                        // The destination is empty because the file is only probed with Exists and
                        // never fetched; the first variant found returns true.
                        file = new DownloadFile(testSource, "", userId, password);
                    }
                    else
                    {
                        file = new DownloadFile(testSource, "");
                    }

                    file.Timeout = SolutionDownloadTimeout;
                    file.WebProxyServer = Core.GetDefaultProxy();
                    if (file.Exists())
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// converts a solution.config exhibit 1 solution center file to the exhibit 2 format to be stored in the solutioncenter.xml file
        /// </summary>
        /// <returns></returns>
        private void OldDocumentConvert()
        {
            try
            {
                // A missing file is only logged here. LoadDocument, which runs next, logs it again
                // and leaves the cache unchanged.
                if (File.Exists(SCDestFile))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(SCDestFile);
                    if (xmlDoc.HasChildNodes)
                    {
                        // Only a version 1 root whose version attribute is exactly 6.0 is
                        // converted; every other document is left as downloaded.
                        if (xmlDoc.DocumentElement.Name == SOLUTION_CENTER_KEY && xmlDoc.DocumentElement.GetAttribute("version") == "6.0")
                        {
                            //do the conversion
                            string xsltPath = string.Empty;
                            // The stylesheet is read from the includes folder under InstallPath.
                            // If it is missing, Load throws, which is wrapped below.
                            xsltPath = System.IO.Path.Combine((string)Core.Settings["InstallPath"], "includes\\SCv1_TO_v2.xsl");
                            XslCompiledTransform myXslTransform = new XslCompiledTransform();
                            myXslTransform.Load(xsltPath);

                            //load the navigator for the doc
                            XPathNavigator myNav = xmlDoc.CreateNavigator();

                            //test the load by transforming it to text
                            XmlTextWriter tw = new XmlTextWriter(SCDestFile, Encoding.UTF8);
                            // xmlDoc already holds the whole original in memory, so the writer can
                            // overwrite SCDestFile while the transform reads through the
                            // navigator. The original is then kept as SCOriginalFile.
                            myXslTransform.Transform(myNav, null, tw);

                            tw.Close();
                            xmlDoc.Save(SCOriginalFile);

                        }
                    }
                }
                else
                {
                    EventLog.ReportError("File does not exist " + SCDestFile);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportError("Exception loading the file " + SCDestFile);
                // The wrapped exception keeps the original as its inner exception, unlike
                // GetSolutionCenterXml, which keeps only the message.
                throw new BrireRenException("Unhandled error loading file" + SCDestFile, e);
            }
        }

        /// <summary>
        /// triggers downloading the Solution Center if it is not available
        /// </summary>
        public bool Init()
        {
            // With no data file, the full download runs, and that download parses and saves the
            // data file when a catalog is found. Otherwise the cached or freshly loaded SCDestFile
            // is re-parsed without contacting the source.
            if (!LocalSCAvailable)
            {
                GetSolutionCenterXml();
            }
            else
            {
                ParseSolutionCenter();
            }
            // Reports success as the data file's existence after the work, so a failed or skipped
            // download returns false.
            return LocalSCAvailable;
        }

        /// <summary>
        /// Load the SolutionCenter.xml document and turn it into an xmlDoc
        /// </summary>
        private void LoadDocument()
        {
            try
            {
                if (File.Exists(SCDestFile))
                {
                    XmlDocument tempDoc = new XmlDocument();
                    tempDoc.Load(SCDestFile);
                    if (tempDoc.HasChildNodes)
                    {
                        m_SolutionCenterDoc = new XmlDocument();
                        // Reloading only the root element's OuterXml builds a document without the
                        // XML declaration, DOCTYPE or other top-level nodes, so the cached copy
                        // carries no DTD reference into SolutionCenterData.xml.
                        m_SolutionCenterDoc.LoadXml(tempDoc.DocumentElement.OuterXml);
                        // GUIDs must be normalized before any parse step, because later lookups
                        // compare them as strings in upper-case braced form.
                        GuidFixUp();
                    }
                    else
                        EventLog.ReportError("Document load failed: " + SCDestFile + ", possibly bad XML");
                }
                else
                {
                    EventLog.ReportError("File does not exist " + SCDestFile);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportError("Exception loading the file " + SCDestFile);
                throw new BrireRenException("Exception in SolnCenterConfigSchedule SCDocument", e);
            }
        }

        /// <summary>
        /// Replaces guids in the Solution Center with consistant replacements
        /// added to replace guids of ...SP, ...SPx64, ...SPia64 etc.
        /// Also runs through all guids in the XML to make sure they are uppercase and formatted correctly
        /// </summary>
        private bool GuidFixUp()
        {
            if (m_SolutionCenterDoc != null)
            {
                // Selects every element carrying at least one of the three GUID attributes;
                // GetAttribute returns an empty string for an absent one, which is skipped.
                XmlNodeList nodes = m_SolutionCenterDoc.SelectNodes("//*[@code or @upgradeCode or @productCode]");
                string node = string.Empty;

                foreach (XmlElement element in nodes)
                {
                    // The try covers the whole element: if code is malformed, the error is logged
                    // and that element's upgradeCode and productCode are left as they were, while
                    // other elements continue.
                    try
                    {
                        node = element.GetAttribute("code");
                        if (!string.IsNullOrEmpty(node))
                        {
                            Guid code = new Guid(node);
                            // Example: bf9d70db-1bcb-4a4c-93a4-f9642fafccd2 becomes
                            // {BF9D70DB-1BCB-4A4C-93A4-F9642FAFCCD2}, the same form that
                            // ToString("B").ToUpper() produces in all later XPath comparisons.
                            element.SetAttribute("code", code.ToString("B").ToUpper());
                        }

                        node = element.GetAttribute("upgradeCode");
                        if (!string.IsNullOrEmpty(node))
                        {
                            Guid upgradeCode = new Guid(node);
                            element.SetAttribute("upgradeCode", upgradeCode.ToString("B").ToUpper());
                        }

                        node = element.GetAttribute("productCode");
                        if (!string.IsNullOrEmpty(node))
                        {
                            Guid productCode = new Guid(node);
                            element.SetAttribute("productCode", productCode.ToString("B").ToUpper());
                        }
                    }
                    catch (Exception)
                    {
                        EventLog.ReportError(string.Format("Invalid Guid {0} on node {1}", node, element.OuterXml));
                    }
                }

                // The reference elements are normalized through their text content. Unlike the
                // attribute loop there is no per-element try, so a malformed value throws out to
                // LoadDocument, which wraps it in BrireRenException.
                nodes = m_SolutionCenterDoc.SelectNodes("//packageUpgradeCodeRef");
                foreach (XmlElement element in nodes)
                {
                    node = element.InnerText;
                    if (!string.IsNullOrEmpty(node))
                    {
                        Guid packageUpgradeCode = new Guid(node);
                        element.InnerText = packageUpgradeCode.ToString("B").ToUpper();
                    }
                }

                nodes = m_SolutionCenterDoc.SelectNodes("//installGroupCodeRef");
                foreach (XmlElement element in nodes)
                {
                    node = element.InnerText;
                    if (!string.IsNullOrEmpty(node))
                    {
                        Guid installGroupCode = new Guid(node);
                        element.InnerText = installGroupCode.ToString("B").ToUpper();
                    }
                }



                return true;
            }
            else return false;
        }

        /// <summary>
        /// Fills up the document with information from the data db
        /// </summary>
        public void ParseSolutionCenter()
        {
            EventLog.ReportVerbose("SolnCenterConfigSchedule parsing " + SCDataFile);
            // Step order is significant. The core GUID is rewritten first so later lookups see
            // Core.ProductGuid, and database presence comes before the MSI version query.
            // installedVersion and canUpdate must exist before UpdateSCTable reads them, and the
            // save comes last.
            FixNSCoreGuid();
            CheckForSolutionInstallation();
            CheckForPackageUpdates();
            UpdateSCTable();
            AddButtonModifiers();
            SaveDataFile();
        }

        private void SaveDataFile()
        {
            // Uses the field directly rather than SCDocument, so a null cache is only logged here
            // and does not trigger another load.
            if (m_SolutionCenterDoc != null)
                m_SolutionCenterDoc.Save(SCDataFile);
            else
                EventLog.ReportError("SolutionCenterDoc was null when trying to save it");
        }

        private void AddButtonModifiers()
        {
            if (SCDocument != null)
            {
                //modify the NS core so that people are not able to uninstall it
                XmlElement element = (XmlElement)SCDocument.SelectSingleNode(@"//packages/package[@upgradeCode='" + Core.ProductGuid.ToString("B").ToUpper() + @"']");
                if (element != null)
                    element.SetAttribute("showRemove", "false");

                //modify Network troubleshooting tool remove it
                element = (XmlElement)SCDocument.SelectSingleNode(@"//packages/package[@upgradeCode='{79850400-162C-4534-AAC4-E20A6F62F813}']");
                if (element != null)
                {
                    element.SetAttribute("showRemove", "false");
                    element.SetAttribute("showUpgrade", "false");
                }

                //modify OS migration.. no longer valid...
                element = (XmlElement)SCDocument.SelectSingleNode(@"//packages/package[@upgradeCode='{E81A4114-5D09-45DC-97F6-4B06F08C9AB0}']");
                if (element != null)
                {
                    element.SetAttribute("showRemove", "false");
                    element.SetAttribute("showUpgrade", "false");
                }
            }
        }

        /// <summary>
        /// Changes all references to the old NS product GUID to the new product GUID (use of upgrade code)
        /// </summary>
        private void FixNSCoreGuid()
        {
            if (SCDocument != null)
            {
                // Packages listed under this fixed upgrade code are moved to Core.ProductGuid. The
                // literal in the XPath below is written in the normalized braced upper-case form
                // that GuidFixUp guarantees.
                Guid notificationServerGuid = new Guid("{BF9D70DB-1BCB-4A4C-93A4-F9642FAFCCD2}");

                //fix the package
                XmlElement element = (XmlElement)SCDocument.SelectSingleNode(@"//packages/package[@upgradeCode='" + notificationServerGuid.ToString("B").ToUpper() + @"']");
                if (element != null)
                {
                    element.SetAttribute("upgradeCode", Core.ProductGuid.ToString("B").ToUpper());
                }

                XmlNodeList elements = SCDocument.SelectNodes(@"//packageUpgradeCodeRef[text()='{BF9D70DB-1BCB-4A4C-93A4-F9642FAFCCD2}']");
                // Unlike the package lookup, every matching reference is rewritten, keeping
                // references consistent with the renamed package.
                foreach (XmlElement node in elements)
                {
                    node.InnerText = Core.ProductGuid.ToString("B").ToUpper();
                }
            }

        }

        /// <summary>
        /// get abandoned solutions from the database and them toSC Document (no version information)
        /// then go through the SC document which should (roughly) reflect the Solution Center
        /// and mark packages as installed
        /// </summary>
        internal void CheckForSolutionInstallation()
        {
            if (SCDocument != null)
            {
                //first clear the solnInNS flag from any current packages
                XmlNodeList nodes = SCDocument.SelectNodes(@"//packages/package");
                // Clearing first means a package keeps solnInNS only if a row in this pass matches
                // it, even when the cached document was already parsed before.
                foreach (XmlElement node in nodes)
                {
                    node.RemoveAttribute("solnInNS");
                }

                //first get any solutions from the new v6.0 table
                DataTable vProduct = new DataTable("vProduct");
                // The first table is required: a failure here is not caught and ends the parse.
                // The second read below tolerates a missing table.
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    string cmdText = @"SELECT * FROM vProduct";
                    SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(cmdText);
                    using (SqlDataAdapter vpAdapter = (SqlDataAdapter)dbContext.CreateDataAdapter(cmdText))
                        vpAdapter.Fill(vProduct);
                }
                ReadSolutionTable(vProduct);
                                    
                //next get any abandoned solutions from 5.5
                //there may not be a 5.5 solution table so we need to wrap this in
                //a try catch
                try
                {
                    // A SqlException from this read is discarded without logging, while any other
                    // exception, including one from ReadSolutionTable, is logged and the parse
                    // continues.
                    vProduct = new DataTable("_5_5_AeXNSSolution");
                    using (DatabaseContext dbContext = DatabaseContext.GetContext())
                    {
                        string cmdText = @"SELECT * FROM _5_5_AeXNSSolution";
                        SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(cmdText);
                        using (SqlDataAdapter vpAdapter = (SqlDataAdapter)dbContext.CreateDataAdapter(cmdText))
                            vpAdapter.Fill(vProduct);
                    }
                    ReadSolutionTable(vProduct);
                }
                catch (SqlException)
                {
                }
                catch (Exception e)
                {
                    EventLog.ReportError("Exception reading _5_5_AeXNSSolution table " + e.Message);
                }
            }
        }

        /// <summary>
        /// populate work for both vProduct table and _5_5_AeXNSSolution table
        /// </summary>
        /// <param name="vsProduct">a datatable to use, either vProduct or _5_5_AeXNSSolution</param>
        internal void ReadSolutionTable(DataTable vsProduct)
        {
            // Null or empty tables do nothing. A row that fails, for example on a Guid column that
            // cannot be cast, is logged and stops processing of the remaining rows of that table.
            if (vsProduct != null && vsProduct.Rows.Count > 0)
            {
                try
                {

                    foreach (DataRow row in vsProduct.Rows)
                    {
                        Guid guid = (Guid)row["Guid"];

                        //now find the guid in our solution center doc
                        XmlElement package = (XmlElement)SCDocument.SelectSingleNode(@"//packages/package[@upgradeCode='" + guid.ToString("B").ToUpper() + @"']");
                        if (package != null)
                        {
                            package.SetAttribute("solnInNS", "true");
                        }
                        else
                        {
                            // Rows with no matching package become new package entries, so
                            // solutions known only to the database still reach the table and the
                            // data file.
                            AddPackageFromDataRow(row);
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportError(string.Format("Exception {0}", e.Message));
                }
            }
        }

        /// <summary>
        /// add the row to the solution center document as an unknown package
        /// </summary>
        /// <param name="row"></param>
        internal void AddPackageFromDataRow(DataRow row)
        {
            // New packages go under the first packages element; without one, the row is dropped
            // silently.
            XmlElement packages = (XmlElement)SCDocument.SelectSingleNode(@"//packages");
            if (packages != null)
            {
                XmlElement newPackage = packages.OwnerDocument.CreateElement("package");
                Guid guid = (Guid)row["Guid"];
                // Rows with an empty GUID and the codes listed in ShouldHide are never added.
                if (guid != Guid.Empty)
                {
                    if (!ShouldHide(guid))
                    {
                        newPackage.SetAttribute("upgradeCode", guid.ToString("B").ToUpper());
                        newPackage.SetAttribute("solnInNS", "true");
                        // solnInSC false marks a package that came from the database rather than
                        // from the downloaded catalog.
                        newPackage.SetAttribute("solnInSC", "false");
                        string name = row["Name"].ToString();
                        string desc = "";
                        // Description is read only when the table has that column. Empty name or
                        // description values (a DBNull gives an empty string) produce no child
                        // element.
                        if (row.Table.Columns.Contains("Description"))
                            desc = row["Description"].ToString();
                        if (!string.IsNullOrEmpty(name))
                        {
                            XmlElement nameElement = packages.OwnerDocument.CreateElement("name");
                            nameElement.InnerText = name;
                            newPackage.AppendChild(nameElement);
                        }
                        if (!string.IsNullOrEmpty(desc))
                        {
                            XmlElement descElement = packages.OwnerDocument.CreateElement("description");
                            descElement.InnerText = desc;
                            newPackage.AppendChild(descElement);
                        }
                        packages.AppendChild(newPackage);
                    }
                }
            }

        }

        private bool ShouldHide(Guid guid)
        {
            // Compares the braced upper-case form against a fixed list; these are the same two
            // codes whose buttons AddButtonModifiers hides when they come from the catalog.
            switch (guid.ToString("B").ToUpper())
            {
                case "{E81A4114-5D09-45DC-97F6-4B06F08C9AB0}":
                case "{79850400-162C-4534-AAC4-E20A6F62F813}":
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Get msi data and viewchange versions.
        /// </summary>
        internal void CheckForPackageUpdates()
        {
            if (SCDocument != null)
            {
                XmlElement documentNode = SCDocument.DocumentElement;
                if (documentNode != null)
                {
                    //get all packages nodes with an upgrade code attribute
                    XmlNodeList packageNodes = documentNode.SelectNodes(@"//packages/package[@upgradeCode]");
                    foreach (XmlElement packageNode in packageNodes)
                    {
                        string packageCode = packageNode.GetAttribute("upgradeCode");

                        //hack to get around the whole product code thing.
                        if (packageCode == Core.ProductGuid.ToString("B").ToUpper())
                        {
                            // MSI enumeration is queried with the literal code that FixNSCoreGuid
                            // replaced; the package attribute itself keeps Core.ProductGuid.
                            packageCode = "{BF9D70DB-1BCB-4A4C-93A4-F9642FAFCCD2}";
                        }

                        string packageVersion = packageNode.GetAttribute("productVersion");

                        string lpszVersion = new string(' ', 38); // "xx.xx.xx", 8 should be enough, 38 is the recommended size, 38 is 2 chars for opening and closing curly braces + 32 charecters of the GUID+ 4 for hyphens = 38, but we need at least 9 characters so we can null terminate (so we can detect and double check later)
                        string maxVersion = string.Empty;

                        int uStatus = 0;

                        //an msi can have more than one installed product installed under the same upgrade code
                        //e.g. for MSDE and SQL, so we get all enumerate all products by upgrade code, and find the
                        //ones we want
                        for (int i = 0; uStatus == 0; i++)
                        {
                            // Related products are enumerated by index until the call returns
                            // non-zero, which also ends the loop. Each success writes a product
                            // code into the 38-character buffer, which is then used for the
                            // version lookup.
                            uStatus = NativeMethods.MsiEnumRelatedProducts(packageCode, 0, i, lpszVersion);
                            if (uStatus == 0)
                            {
                                string strVersion = GetMSIProductVersionInfo(lpszVersion);
                                if (!string.IsNullOrEmpty(strVersion))
                                {
                                    if (string.IsNullOrEmpty(maxVersion))
                                        maxVersion = strVersion;
                                    else
                                    {
                                        // Tracks the highest version across all related products.
                                        // For example, 6.0.100 then 6.1.20 leaves 6.1.20, because
                                        // NewerVersion compares numerically part by part.
                                        if (NewerVersion(strVersion, maxVersion))
                                            maxVersion = strVersion;
                                    }
                                    // Each installed related product gets its own msiProduct
                                    // child, so repeated parses of the same cached document append
                                    // further children.
                                    XmlElement msiProductNode = packageNode.OwnerDocument.CreateElement("msiProduct");
                                    msiProductNode.SetAttribute("version", strVersion);
                                    msiProductNode.SetAttribute("productCode", lpszVersion);
                                    packageNode.AppendChild(msiProductNode);

                                    // The package's productCode is taken from the first related
                                    // product that reports a version, unless the catalog already
                                    // supplied one.
                                    if (!packageNode.HasAttribute("productCode") &&
                                        lpszVersion != string.Empty)
                                        packageNode.SetAttribute("productCode", lpszVersion);
                                }
                            }
                            else
                            {
                                // Runs at most once per package, on the call that ends the loop,
                                // and logs only when the database lists the solution but no
                                // installed version was found.
                                if (packageNode.GetAttribute("solnInNS") == "true" && maxVersion == string.Empty)
                                {
                                    EventLog.ReportVerbose(string.Format(@"MSI lookup failure.  Product {0} is in the NS database but MSI version information not available.  upgradeCode={1}", packageNode.GetAttribute("productName"), packageCode));
                                }
                            }

                            // The buffer is refilled with spaces before the next index so each
                            // call starts from a fresh 38-character string.
                            lpszVersion = new string(' ', 38); // reset
                        }

                        //got through all installed versions of the product with the given upgrade code, and didn't get anything??
                        if (maxVersion == string.Empty)
                        {
                            // Not installed here: canUpdate is set but installedVersion is empty,
                            // and UpdateSCTable ignores canUpdate in that case.
                            packageNode.SetAttribute("canUpdate", "true");
                            packageNode.SetAttribute("installedVersion", "");
                        }
                        else
                        {
                            packageNode.SetAttribute("installedVersion", maxVersion);

                            // An update is offered only when the catalog's productVersion is
                            // strictly higher. Example: catalog 6.1.30 over installed 6.1.20 gives
                            // true, while an empty productVersion gives false.
                            bool canUpdate = NewerVersion(packageVersion, maxVersion);
                            if (canUpdate)
                                packageNode.SetAttribute("canUpdate", "true");
                            else
                                packageNode.RemoveAttribute("canUpdate");
                        }
                    }
                }
            }
            else
            {
                EventLog.ReportError("Parsing Error, SCDocument was null");
            }
        }

        internal void UpdateSCTable()
        {
            //copy data to temp table
            DataTable scTable = new DataTable();
            // A snapshot of all existing rows is taken once; each package is then matched against
            // it by GUID to choose between update and insert.
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                string cmdText = @"Select * from SolutionCenterUpdate";
                using (SqlDataAdapter adapter = (SqlDataAdapter)dbContext.CreateDataAdapter(cmdText))
                {
                    adapter.Fill(scTable);
                }
            }

            if (SCDocument != null)
            {
                XmlElement documentNode = SCDocument.DocumentElement;
                if (documentNode != null)
                {
                    XmlNodeList packageNodes = documentNode.SelectNodes(@"//packages/package");
                    foreach (XmlElement packageNode in packageNodes)
                    {
                        string name = string.Empty;
                        // The display name comes from a name child if present, else from the
                        // productName attribute, else it is empty.
                        XmlElement productNode = (XmlElement)packageNode.SelectSingleNode("name");
                        if (productNode != null)
                            name = productNode.InnerText;
                        else
                            name = packageNode.GetAttribute("productName");
                        string upgradeCode = packageNode.GetAttribute("upgradeCode");
                        int iUpdateAvail = 0;
                        int iInstalled = 0;

                        // installed is 1 whenever an installed version was recorded, and
                        // updateAvail can be 1 only for installed packages whose canUpdate is
                        // exactly true.
                        if (!string.IsNullOrEmpty(packageNode.GetAttribute("installedVersion")))
                        {
                            iInstalled = 1;
                            string updateAvail = packageNode.GetAttribute("canUpdate");
                            bool bUpdateAvail = updateAvail.Equals("true") ? true : false;
                            if (bUpdateAvail)
                                iUpdateAvail = 1;
                        }
                        bool bUpdate = false;

                        foreach (DataRow row in scTable.Rows)
                        {
                            Guid guid = (Guid)row["Guid"];
                            // Every package reaching here needs a parseable upgradeCode; an empty
                            // or malformed one makes the Guid constructor throw, and that
                            // exception ends the parse.
                            Guid upgCode = new Guid(upgradeCode);
                            if (guid == upgCode)
                            {
                                //do an item update in the db
                                bUpdate = true;
                                break;
                            }
                        }
                        if (bUpdate)
                        {
                            EventLog.ReportVerbose(string.Format("Updating Solution, name={0}, upgradeCode={1}, installed={2}, updateAvail={3}", name, upgradeCode, iInstalled, iUpdateAvail));
                            UpdateSolutionInDB(upgradeCode, name, iUpdateAvail, iInstalled);
                        }
                        else
                        {
                            EventLog.ReportVerbose(string.Format("Inserting Solution, name={0}, upgradeCode={1}, installed={2}, updateAvail={3}", name, upgradeCode, iInstalled, iUpdateAvail));
                            InsertSolutionInDB(upgradeCode, name, iUpdateAvail, iInstalled);
                        }
                    }
                }
            }
            else
                EventLog.ReportError("Parsing error, SCDocument was null");

        }

        internal void InsertSolutionInDB(string guid, string name, int updateAvail, int installed)
        {
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                // Parameterized insert; ModifiedDate is stamped with the database server's clock
                // via getdate().
                SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("insert into [SolutionCenterUpdate] ([Guid], [Name], [UpdateAvailable], [Installed], [ModifiedDate]) values (@Guid, @Name, @UpdateAvailable, @Installed, getdate())");

                SqlParameter param = cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
                param.Value = new Guid(guid);
                param = cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                param.Value = name;
                param = cmd.Parameters.Add("@UpdateAvailable", SqlDbType.Int);
                param.Value = updateAvail;
                param = cmd.Parameters.Add("@Installed", SqlDbType.Int);
                param.Value = installed;

                cmd.ExecuteNonQuery();
            }
        }

        internal void UpdateSolutionInDB(string guid, string name, int updateAvail, int installed)
        {
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                // Matches on the Guid column and rewrites the same value, refreshing name, flags
                // and ModifiedDate.
                SqlCommand cmd = (SqlCommand)dbContext.CreateCommand
                    (@"update [SolutionCenterUpdate] set [Guid]=@Guid, [Name]=@Name, [UpdateAvailable]=@UpdateAvailable, [Installed]=@Installed, [ModifiedDate]=getdate() where [Guid]=@Guid");

                SqlParameter param = cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
                param.Value = new Guid(guid);
                param = cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                param.Value = name;
                param = cmd.Parameters.Add("@UpdateAvailable", SqlDbType.Int);
                param.Value = updateAvail;
                param = cmd.Parameters.Add("@Installed", SqlDbType.Int);
                param.Value = installed;

                cmd.ExecuteNonQuery();
            }
        }

        internal string GetMSIProductVersionInfo(string strGuid)
        {
            // bufferSize goes in as the buffer capacity and comes back as the length written,
            // which is used to trim the padding.
            int bufferSize = 128;
            string buffer = new string(' ', bufferSize);
            string version = string.Empty;
            try
            {
                Guid productCode = new Guid(strGuid);
                int status = NativeMethods.MsiGetProductInfo(productCode.ToString("B"), "Version", buffer, ref bufferSize);
                buffer = buffer.Substring(0, bufferSize);
                if (status == 0 && buffer.Length > 0)
                {
                    // The Version property arrives as a packed integer. Example: 16908291 is
                    // 0x01020003, giving major 1 (bits 24-31), minor 2 (bits 16-23) and build 3
                    // (low 16 bits), so the result is 1.2.3.
                    Int64 verint = int.Parse(buffer);
                    version = string.Format("{0}.{1}.{2}", (verint >> 24) & 0xFF, (verint >> 16) & 0xFF, verint & 0xFFFF);
                }
                else
                {
                    EventLog.ReportWarning(string.Format("MsiGetProductInfo returned {0} on product {1}", status, strGuid));
                }
            }
            catch
            {
            }

            // Any exception, such as a product code that is not a GUID or a non-numeric buffer, is
            // discarded and an empty version is returned, which callers treat as not installed.
            return version;
        }

        #region MSI Wrapper Methods
        /// <summary>
        /// This method is deprecated, please use the method under Brareza.Interop.NativeMethods instead.
        /// </summary>
        [Obsolete("Please use Brareza.Interop.NativeMethods.MsiGetProductInfo instead", false)]
        public static int MsiGetProductInfo(string Product, string Attribute, string Buffer, ref int length)
        {
            // Both static wrappers only forward to NativeMethods and are not used by this class.
            return NativeMethods.MsiGetProductInfo(Product, Attribute, Buffer, ref length);
        }

        /// <summary>
        /// This method is deprecated, please use the method under Brareza.Interop.NativeMethods instead.
        /// </summary>
        [Obsolete("Please use Brareza.Interop.NativeMethods.MsiEnumRelatedProducts instead", false)]
        public static int MsiEnumRelatedProducts(string UpgradeCode, int dwReserved, int iProductIndex, string ProductBuffer)
        {
            return NativeMethods.MsiEnumRelatedProducts(UpgradeCode, dwReserved, iProductIndex, ProductBuffer);
        }
        #endregion

        internal bool NewerVersion(string strVersion1, string strVersion2)
        {
            int i = CompareVersions(strVersion1, strVersion2);
            // Strictly greater: equal versions, and an empty first argument, give false.
            return i > 0;
        }

        internal int CompareVersions(string strVersion1, string strVersion2)
        {
            char[] comma = new char[1];
            comma[0] = '.';
            int nParts = 0;

            if (string.IsNullOrEmpty(strVersion1) || string.IsNullOrEmpty(strVersion2))
            {
                // An empty first argument gives -1 even when both are empty; an empty second
                // argument with a non-empty first gives 1.
                if (string.IsNullOrEmpty(strVersion1))
                    return -1;
                else
                    return 1;
            }
            else
            {
                string[] parts1 = strVersion1.Split(comma);
                string[] parts2 = strVersion2.Split(comma);

                // Parts are compared as integers from the left, and the shorter version loses on a
                // tie. For example, 6.1 against 6.1.5 gives -1 and 7.0 against 6.9 gives 1; a
                // non-numeric part makes int.Parse throw.
                nParts = parts1.Length > parts2.Length ? parts1.Length : parts2.Length;

                for (int i = 0; i < nParts; i++)
                {
                    if (i >= parts1.Length)
                        return -1;
                    if (i >= parts2.Length)
                        return 1;
                    int v1 = int.Parse(parts1[i]);
                    int v2 = int.Parse(parts2[i]);
                    if (v1 < v2)
                        return -1;
                    if (v1 > v2)
                        return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Get a list of the all locale tags (in priority order) along with an empty string
        /// </summary>
        /// <returns></returns>
        internal string[] GetLocaleTags()
        {
            ArrayList alTags = new ArrayList();
            // Returns the full culture name, then its language part, then an empty string meaning
            // the unsuffixed file. en-US gives en-US, en and empty; a culture with an empty name
            // logs an error and yields only the empty tag.
            string currentLocale = CultureInfo.CurrentCulture.Name;
            if (!string.IsNullOrEmpty(currentLocale))
            {
                alTags.Add(currentLocale);
                if (currentLocale.IndexOf("-") != -1)
                {
                    // Splitting into at most two pieces keeps only the text before the first
                    // hyphen, so zh-Hant-TW adds zh.
                    string[] strParts = currentLocale.Split(new char[] { '-' }, 2);
                    //just in case!
                    if (strParts.Length == 2)
                        alTags.Add(strParts[0]);
                }
            }
            else
            {
                EventLog.ReportError("Failed reading currentCulture");
            }

            alTags.Add(string.Empty);
            return (string[])alTags.ToArray(System.Type.GetType("System.String"));

        }

        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {
            EventLog.ReportVerbose(String.Format("OnSaveState for Item \"{0}\"", Name));

            // Base state is wrapped in an itemData element; OnRestoreState passes the element
            // straight back to the base, which is expected to read that layout.
            xmlBuilder.WriteStartElement("itemData");
            base.OnSaveState(xmlBuilder);
            xmlBuilder.WriteEndElement();
        }

        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            EventLog.ReportVerbose(String.Format("OnRestoreState for Item \"{0}\"", Name));
            base.OnRestoreState(restoreXmlElement);
        }
    }
}
