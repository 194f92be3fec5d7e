/*
 * Reads and changes IIS site configuration through ServerManager, and uses the registry,
 * LocalMachine certificate stores, WMI, DNS and HTTP probes for the rest.
 * DetectWebSiteConfiguration drives the main path: it finds a site by name, parses its first
 * usable http and https bindings, reads sslFlags at site level and then per application, looks up
 * the HTTPS certificate through GetSiteHttpsCertificate, and finally calls SetFqdn on the
 * resulting IssSiteConfig. The registry value written by SetWebSiteRegistry is what
 * GetWebSiteRegistry and GetBrarezaWebSiteName later read back to map a stored site path to a site
 * name. Methods that change IIS persist their work with CommitChanges before their ServerManager
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Web.Administration;

namespace AIM_InstallReadinessCheck
{
    /// <summary>
    /// Static helpers only. Each method that touches IIS opens and disposes its own ServerManager,
    /// so no IIS state is kept between calls.
    /// </summary>
    public sealed class IrcIISManagement
    {
        /// <summary>
        /// Snapshot filled by DetectWebSiteConfiguration. Ports stay -1 and strings stay empty when
        /// no matching binding was parsed.
        /// </summary>
        public class IssSiteConfig
        {
            public bool HttpBindingConfigured { get; set; }
            public bool HttpsBindingConfigured { get; set; }
            /// <summary>
            /// Tests bit 8 of the stored sslFlags value; SSLCertificateRequired tests bit 64 the
            /// same way.
            /// </summary>
            public bool SSLRequired => (SslSettingsFlags & 8) != 0;
            public bool SSLCertificateRequired => (SslSettingsFlags & 64) != 0;
            public X509Certificate2 Certificate { get; set; }
            public int HttpPort { get; set; } = -1;
            public int HttpsPort { get; set; } = -1;
            public string IpBinding { get; set; } = string.Empty;
            public string HostHeader { get; set; } = string.Empty;
            public string SslIpBinding { get; set; } = string.Empty;
            public string SslHostHeader { get; set; } = string.Empty;
            public string Name { get; set; } = string.Empty;
            public string Id { get; set; } = string.Empty;
            public string FriendlyName { get; set; } = string.Empty;
            public string HttpFqdn { get; set; } = string.Empty;
            public string SslFqdn { get; set; } = string.Empty;
            /// <summary>
            /// A parsed HTTPS binding (HttpsPort not -1) makes the SSL name the reported one.
            /// DetectWebSiteConfiguration resolves only that matching name, so the other one stays
            /// empty.
            /// </summary>
            public string FQDN => HttpsPort == -1 ? HttpFqdn : SslFqdn;
            public int SslSettingsFlags { get; set; }

            /// <summary>
            /// Resolves a host name for the site and stores it in SslFqdn or HttpFqdn. On a
            /// domain-joined machine it reverse-resolves the binding address, or the first local
            /// address when the binding is not a literal IP (for example "*" or the "localhost"
            /// default set by DetectWebSiteConfiguration). Off a domain it uses the machine name.
            /// </summary>
            public void SetFqdn(bool ssl)
            {
                var result = string.Empty;
                var ipBinding = ssl ? SslIpBinding : IpBinding;
                if (JoinedToDomain())
                {
                    IPAddress ip;
                    if (IPAddress.TryParse(ipBinding, out ip))
                    {
                        result = GetFqdn(ip, ssl);
                    }
                    else
                    {
                        var hostName = Dns.GetHostName();
                        var hostEntry = Dns.GetHostEntry(hostName);
                        // With no local addresses, the bare host name is kept only if it answers
                        // HTTP 200 on the site's port; otherwise the result stays empty.
                        if (hostEntry.AddressList.Length > 0)
                        {
                            ip = hostEntry.AddressList[0];
                            result = GetFqdn(ip, ssl);
                        }
                        else if (CheckWeb(hostName, ssl, ssl ? HttpsPort : HttpPort))
                        {
                            result = hostName;
                        }
                    }
                }
                else
                {
                    result = Environment.MachineName;
                }
                if (ssl) SslFqdn = result;
                else HttpFqdn = result;
            }

            /// <summary>
            /// Reverse-resolves ip and picks among the aliases that answer 200 on the site's port.
            /// With HostHeader set, an alias equal to it wins at once and otherwise the last
            /// responding alias is kept; without a host header the first responding alias wins.
            /// Example: aliases a, b, c with b and c responding and none matching the header gives
            /// c.
            /// </summary>
            private string GetFqdn(IPAddress ip, bool ssl)
            {
                var result = string.Empty;
                try
                {
                    var ipHostEntry = Dns.GetHostEntry(ip);
                    foreach (var alias in ipHostEntry.Aliases)
                    {
                        if (CheckWeb(alias, ssl, ssl ? HttpsPort : HttpPort))
                        {
                            if (!string.IsNullOrEmpty(HostHeader))
                            {
                                if (alias == HostHeader)
                                {
                                    result = alias;
                                    break;
                                }
                                result = alias;
                            }
                            else
                            {
                                result = alias;
                                break;
                            }
                        }
                    }
                    // No responding alias, so the name from the reverse lookup is used.
                    if (result == string.Empty) result = ipHostEntry.HostName;
                }
                catch (Exception)
                {
                    result = Dns.GetHostName();
                }
                if (result == string.Empty) result = Dns.GetHostName();
                return result;
            }
        }

        /// <summary>
        /// Returns -1 for an unknown pool, otherwise the numeric value of the pool's ObjectState.
        /// </summary>
        public static int GetAppPoolState(string appPoolName)
        {
            using (var serverManager = new ServerManager())
            {
                var ap = serverManager.ApplicationPools[appPoolName];
                if (ap == null)
                    return -1;

                return (int)ap.State;
            }
        }

        /// <summary>
        /// Returns -1 when the pool is unknown and 0 once Start has been called; exceptions from
        /// Start propagate to the caller.
        /// </summary>
        public static int StartAppPool(string appPoolName)
        {
            using (var serverManager = new ServerManager())
            {
                var ap = serverManager.ApplicationPools[appPoolName];
                if (ap == null)
                    return -1;

                ap.Start();
            }
            return 0;
        }

        /// <summary>
        /// Same contract as StartAppPool, but recycles the pool.
        /// </summary>
        public static int RecycleAppPool(string appPoolName)
        {
            using (var serverManager = new ServerManager())
            {
                var ap = serverManager.ApplicationPools[appPoolName];
                if (ap == null)
                    return -1;

                ap.Recycle();
            }
            return 0;
        }

        /// <summary>
        /// Writes the site path under a Software subkey of HKLM, creating the key if it is absent.
        /// This needs write access to HKLM, and GetWebSiteRegistry reads the value back.
        /// </summary>
        public static void SetWebSiteRegistry(string siteId)
        {
            if (siteId == null)
                throw new ArgumentNullException(nameof(siteId), "SiteId must not be null.");

            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Brareza"))
                // ReSharper disable once PossibleNullReferenceException
                key.SetValue("WebSite", siteId);
        }

        /// <summary>
        /// Falls back to the built-in path for site 1 when either the key or the value is missing.
        /// </summary>
        public static string GetWebSiteRegistry()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Brareza"))
                return key == null
                    ? "IIS://LocalHost/W3SVC/1/Root/Brareza"
                    : (string)key.GetValue("WebSite", "IIS://LocalHost/W3SVC/1/Root/Brareza");
        }

        /// <summary>
        /// Sets HTTP/HTTPS (http by default) port binding of the specified website.
        /// </summary>
        /// <param name="sSiteName">The website name.</param>
        /// <param name="bindingType">The binding type (http|https).</param>
        /// <param name="nNewPort">The new port binding.</param>
        /// <param name="certificate">The SSL certificate.</param>
        /// <param name="storeName">Certificate store name e.g. WebHosting.</param>
        /// <returns>Succeeded</returns>
        public static bool SetPortBinding(string sSiteName, string bindingType, int nNewPort, X509Certificate2 certificate = null, string storeName = null)
        {
            // Returns false only when the site does not exist; every other path commits, even when
            // nothing changed.
            using (var objSm = new ServerManager())
            {
                if (objSm.Sites[sSiteName] == null) return false;
                var bindings = objSm.Sites[sSiteName].Bindings.Where(b => b.Protocol == bindingType).ToList();
                Binding port = null;
                foreach (var b in bindings)
                {
                    // The leading colon keeps ports apart: when looking for 443, "*:8443:" does
                    // not contain ":443:" while "*:443:" does.
                    if (b.BindingInformation.Contains(string.Format(":{0}:", nNewPort)))
                    {
                        port = b;
                        break;
                    }
                }
                // Is it a https request?
                if (certificate != null)
                {
                    // an existing binding on this port is replaced
                    if (port != null) objSm.Sites[sSiteName].Bindings.Remove(port);
                    // ":port:" means all unassigned addresses and no host header; this overload
                    // stores the certificate hash and store name in the new binding.
                    objSm.Sites[sSiteName].Bindings.Add(string.Format(":{0}:", nNewPort), certificate.GetCertHash(), storeName);
                }
                else
                {
                    // Without a certificate, an existing binding on the port is left unchanged, so
                    // repeated calls add only one binding.
                    if (port == null)
                        objSm.Sites[sSiteName].Bindings.Add(string.Format(":{0}:", nNewPort), bindingType);
                }
                objSm.CommitChanges();
                return true;
            }
        }

        /// <summary>
        /// siteName is a configuration location, so either a site name or a "site/app path" works.
        /// The value replaces whatever sslFlags held there and is committed at once.
        /// </summary>
        public static void SetSSLFlags(string sslFlags, string siteName)
        {
            using (var serverManager = new ServerManager())
            {
                var section = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", siteName);
                // ReSharper disable once PossibleNullReferenceException
                section["sslFlags"] = sslFlags;
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// flags receives the stored value whenever one exists, even when false is returned. The
        /// result is true only when bit 8 is set, matching SSLRequired.
        /// </summary>
        public static bool IsSSLRequiredForSite(string name, out int flags)
        {
            flags = 0;
            using (var serverManager = new ServerManager())
            {
                var section = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", name);
                if (section?["sslFlags"] != null)
                {
                    flags = (int)section["sslFlags"];
                    if ((flags & 8) != 0) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the Brareza web site.
        /// </summary>
        public static string GetBrarezaWebSiteName()
        {
            var website = GetWebSiteRegistry();
            if (string.IsNullOrEmpty(website)) return null;
            var matches = Regex.Match(website, @"^IIS://([^/]+)/([^/]+/[^/]+)");
            if (!matches.Success) return null;
            var sid = matches.Groups[2].Value; // e.g. "W3SVC/1"
            if (string.IsNullOrEmpty(sid)) return null;
            var idx = sid.IndexOf("/", StringComparison.Ordinal);
            // ReSharper disable once InvertIf
            if (idx != -1 && long.TryParse(sid.Substring(idx + 1), out var id))
            {
                using (var serverManager = new ServerManager())
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var s in serverManager.Sites)
                    {
                        if (s.Id == id) return s.Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no site name matches, ignoring case. Name and FriendlyName keep the
        /// caller's spelling, not the site's.
        /// </summary>
        public static IssSiteConfig DetectWebSiteConfiguration(string name)
        {
            IssSiteConfig c = null;
            using (var serverManager = new ServerManager())
            {
                foreach (var s in serverManager.Sites)
                {
                    if (s.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        c = new IssSiteConfig { Name = name, FriendlyName = name, Id = s.Id.ToString() };
                        // 1. Http Binding
                        foreach (var binding in s.Bindings.Where(b => b.Protocol == "http"))
                        {
                            c.HttpBindingConfigured = true;
                            var bindingInfo = binding.BindingInformation.Split(':');
                            if (bindingInfo.Length > 1 && int.TryParse(bindingInfo[1], out var httpPort))
                            {
                                if (bindingInfo.Length >= 1) c.IpBinding = bindingInfo[0]; // ip_address
                                if (bindingInfo.Length > 2) c.HostHeader = bindingInfo[2]; // hostheader
                                c.HttpPort = httpPort;
                                break;
                            }
                        }
                        // An empty address part becomes "localhost", which SetFqdn treats as a
                        // non-IP and so resolves through the local host entry.
                        if (string.IsNullOrEmpty(c.IpBinding)) c.IpBinding = "localhost"; // restore default

                        // 2. Https Binding
                        foreach (var binding in s.Bindings.Where(b => b.Protocol == "https"))
                        {
                            c.HttpsBindingConfigured = true;
                            var bindingInfo = binding.BindingInformation.Split(':');
                            if (bindingInfo.Length > 1 && int.TryParse(bindingInfo[1], out var httpsPort))
                            {
                                if (bindingInfo.Length >= 1) c.SslIpBinding = bindingInfo[0]; // ip_address
                                if (bindingInfo.Length > 2) c.SslHostHeader = bindingInfo[2]; // hostheader
                                c.HttpsPort = httpsPort;
                                break;
                            }
                        }
                        // 3. Ssl Settings
                        var section = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", name);
                        if (section?["sslFlags"] != null) c.SslSettingsFlags = (int)section["sslFlags"];
                        if (!c.SSLRequired)
                        {
                            foreach (var app in s.Applications)
                            {
                                if (IsSSLRequiredForSite(s.Name + app.Path, out var flags))
                                {
                                    c.SslSettingsFlags = flags;
                                    break;
                                }
                            }
                        }
                        // 4. Ssl certificate
                        c.Certificate = GetSiteHttpsCertificate(name, true);
                        // 5. Fully Qualified Domain Name
                        c.SetFqdn(c.HttpsPort != -1);
                        break;
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Finds the certificate of the site's first https binding by its hash in LocalMachine
        /// stores. A store name that parses as StoreName (ignoring case) limits the search to that
        /// store. Any other name is tried first as a custom store, and then the default list is
        /// searched in order. Without includePrivateKey, a copy built from RawData is returned,
        /// which carries only the public part.
        /// </summary>
        public static X509Certificate2 GetSiteHttpsCertificate(string siteName, bool includePrivateKey)
        {
            var storeNames = new List<StoreName>
            {
                StoreName.My,
                StoreName.AddressBook,
                StoreName.AuthRoot,
                StoreName.CertificateAuthority,
                StoreName.Root,
                StoreName.TrustedPeople,
                StoreName.TrustedPublisher
            };
            string thumbprint;
            string namedStore = null;
            using (var serverManager = new ServerManager())
            {
                if (serverManager.Sites[siteName] == null) return null; // should never
                var httpsBinding = serverManager.Sites[siteName].Bindings.FirstOrDefault(b => b.Protocol == "https");
                if (httpsBinding?.CertificateHash == null) return null;
                // Hash bytes become the uppercase hex thumbprint string that Find matches against.
                thumbprint = string.Concat(Array.ConvertAll(httpsBinding.CertificateHash, o => o.ToString("X2")));
                if (!string.IsNullOrEmpty(httpsBinding.CertificateStoreName))
                {
                    try
                    {
                        var storeName = (StoreName) Enum.Parse(typeof(StoreName), httpsBinding.CertificateStoreName, true);
                        storeNames.Clear();
                        storeNames.Add(storeName);
                    }
                    catch (Exception) { namedStore = httpsBinding.CertificateStoreName; /* named store first, then all stores default */ }
                }
            }
            if (namedStore != null)
            {
                X509Certificate2 named = null;
                // A store that does not exist or cannot be read leaves the search to the default stores.
                try { named = LoadCertificateFromStore(new X509Store(namedStore, StoreLocation.LocalMachine), OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly, thumbprint, false); }
                catch (Exception) { }
                if (named != null) return includePrivateKey ? named : new X509Certificate2(named.RawData);
            }
            // In the default search, an exception from opening a store propagates to the caller.
            foreach (var storeName in storeNames)
            {
                var certificate = LoadCertificateFromStore(storeName, StoreLocation.LocalMachine, thumbprint, false);
                if (certificate != null) return includePrivateKey ? certificate : new X509Certificate2(certificate.RawData);
            }
            return null;
        }

        internal static X509Certificate2 LoadCertificateFromStore(StoreName storeName, StoreLocation storeLocation, string certificateThumbprint, bool bValidOnly)
        {
            return LoadCertificateFromStore(new X509Store(storeName, storeLocation), OpenFlags.ReadOnly, certificateThumbprint, bValidOnly);
        }

        /// <summary>
        /// The store is closed in finally even when Open or Find throws. Every call shown passes
        /// bValidOnly false, so validity is not checked, and the first match is returned.
        /// </summary>
        private static X509Certificate2 LoadCertificateFromStore(X509Store store, OpenFlags openFlags, string certificateThumbprint, bool bValidOnly)
        {
            X509Certificate2 cert = null;
            try
            {
                store.Open(openFlags);
                // Find the certificate by its thumbprint.
                var certCol = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, bValidOnly);

                if (certCol.Count > 0)
                {
                    cert = certCol[0];
                }
            }
            finally
            {
                store?.Close();
            }
            return cert;
        }

        /// <summary>
        /// Queries WMI Win32_ComputerSystem and returns true if any returned instance reports
        /// partofdomain.
        /// </summary>
        private static bool JoinedToDomain()
        {
            var result = false;
            var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem"));
            foreach (var o in searcher.Get())
            {
                var mo = (ManagementObject)o;
                if ((bool) mo["partofdomain"]) result = true;
            }
            return result;
        }

        /// <summary>
        /// Sends one request to the site root with the process's default credentials and returns
        /// true only for status 200. Any exception, such as an error status or a TLS failure, gives
        /// false. Turning KeepAlive off means each probe closes its connection.
        /// </summary>
        private static bool CheckWeb(string hostname, bool ssl, int port)
        {
            var result = false;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ssl
                    ? $"https://{hostname}:{port}"
                    : $"http://{hostname}:{port}");
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                var response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK) result = true;
                response.Close();
            }
            catch (Exception) { /* Fallback to default 'false' */ }
            return result;
        }
    }
}
