using System;
using System.IO;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Discovery;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Brareza.Common;
namespace Brareza.NS.AgentManagement.ConnectionProfiles
{
  [Guid( "00d1dbe0-8e23-404d-a2ad-d51caae75f4c" )]
  public class InstallPackageUtils
  {
    #region Agent Install PackageXML Creation

    internal static string GenerateProfileXMLForSiteServer(Guid siteServerID)
    {
      if( siteServerID == Guid.Empty )
        return null;

      // Returns null when the site server has no linked profile, when the linked item is not a
      // ConnectionProfile, or when that profile is disabled.
      Guid profileGUID = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferenceParentGuid(siteServerID, "profilebycomputer");

      if( profileGUID == Guid.Empty )
        return null;
      
      ConnectionProfile cp = Item.GetItem( profileGUID, ItemLoadFlags.IgnoreSecurity ) as ConnectionProfile;

      if( ( cp == null ) ||
        ( !cp.Enabled ) )
      {
        return null;
      }

      return LoadProfileXML(cp);
    }

    internal static string GenerateProfileXMLForURL(string sURL)
    {
      // Unlike the site server variant, this method returns an empty string rather than null when
      // nothing is found.
      if (string.IsNullOrEmpty(sURL))
        return string.Empty;

      ConnectionProfile connectionProfile = LookupCorrespondingProfile(sURL);
      if (connectionProfile != null)
        return LoadProfileXML(connectionProfile);

      return string.Empty;
    }

    private static string LoadProfileXML( ConnectionProfile profile )
    {
      StringWriter sw = new StringWriter();
      XmlTextWriter xw = new XmlTextWriter( sw );
      xw.Formatting = Formatting.Indented;

      //need to include certificate
      ConnectionProfile.ConnectionOptions options = profile.NSConnectionTypes | ConnectionProfile.ConnectionOptions.kOnClientConfig;
      //force to NS connection type so that client knows it is a server connection profile
      options &= ~ConnectionProfile.ConnectionOptions.kPkgSvrOnClient; 

      if( profile.SSLCertificate.Count > 0 )
        options |= ConnectionProfile.ConnectionOptions.kCertificate;

      profile.OnToXml( ref xw, options );

      // The writer must be closed before sw.ToString() so that all buffered output is flushed into
      // the string.
      xw.Close();
      sw.Close();

      return sw.ToString();
    }
    
    /// <summary>
    /// create a default install package xml based on Notification Server
    /// installation settings
    /// </summary>
    public static string GenerateDefaultInstallXML(bool bHttps)
    {
      //load default connection profile
      Item itemConnectionProfile = Item.GetItem(Core.NSCommunicationProfileGuid) as Item;
      if (itemConnectionProfile == null)
        throw new InvalidOperationException("Failed to load default connection profile.");

      //load domain discovery settings
      DomainDiscoveryItem discovery = (DomainDiscoveryItem) Item.GetItem( Core.NSAgentInstallationSettingsItemGuid );
      if (discovery == null)
        throw new InvalidOperationException("Failed to load default installation settings.");

      // The requested transport must be enabled on the default profile; each check rejects only
      // its own transport.
      if (!((ConnectionProfile)itemConnectionProfile).HTTPConnection && !bHttps)
        throw new InvalidOperationException("Failed to create install XML for unsupported connection type.");

      if (!((ConnectionProfile)itemConnectionProfile).HTTPSConnection)
      {
        if (bHttps)
          throw new InvalidOperationException("Failed to create install XML for unsupported connection type.");
      }

      ConnectionProfile.ConnectionOptions options = ConnectionProfile.ConnectionOptions.kIncludedAlways;
      options |= (bHttps ? ConnectionProfile.ConnectionOptions.kHTTPS : ConnectionProfile.ConnectionOptions.kHTTP);

      return InstallPackageUtils.GenerateInstallXML((ConnectionProfile) itemConnectionProfile, options, discovery, Guid.Empty, null);
    }

    /// <summary>
    /// generate the install package XML from NS server install profile + etc
    /// </summary>
    public static string GenerateInstallXML( ConnectionProfile profile, 
      ConnectionProfile.ConnectionOptions options, DomainDiscoveryItem settings, Guid enrollmentToken, string sCreateDir)
    {
      if( profile == null )
        throw new ArgumentException("Connection profile can't be null.", "profile");

      if( settings == null )
        throw new ArgumentException("Agent install settings can't be null.", "settings");

      StringWriter sw = new StringWriter();
      XmlTextWriter xw = new XmlTextWriter( sw );
      xw.Formatting = Formatting.Indented;

      xw.WriteStartElement( "install" );

      // The token attribute is written only for a non-empty token, and it must come before any
      // child element is written.
      if( enrollmentToken != Guid.Empty )
      {
        xw.WriteAttributeString("token", enrollmentToken.ToString());
      }

      profile.OnToXml( ref xw, options );

      // The download profile block is added only for non-default profiles; its failures are logged
      // and do not stop the rest of the XML from being built.
      if (profile.Guid != Core.NSCommunicationProfileGuid)
      {
        //agent download profile needs to be added only if it is not the default Notification Server profile
        try
        {
          ConnectionProfile dlprofile = (ConnectionProfile)Item.GetItem(Core.NSCommunicationProfileGuid);
          if (dlprofile != null)
          {
            xw.WriteStartElement("agentPackageDownload"); //download profile

            //need to include certificate
            ConnectionProfile.ConnectionOptions downloadoptions = dlprofile.NSConnectionTypes;
            
            downloadoptions &= ~ConnectionProfile.ConnectionOptions.kPkgSvrOnClient; //agent download profile won't have pkgsvr role
            if (dlprofile.SSLCertificate.Count > 0)
              downloadoptions |= ConnectionProfile.ConnectionOptions.kCertificate;

            dlprofile.OnToXml(ref xw, downloadoptions);

            xw.WriteEndElement();
          }
          else
          {
            EventLog.ReportError("Failed to populate installation XML with agent package download profile.");
          }
        }
        catch (Exception e)
        {
          EventLog.ReportException("Failed to populate installation XML with agent package download profile.", e);
        }
      }

      //write the settings portion
      xw.WriteStartElement( "settings" );
      // Silent install is always written as True; the other flags come from the install settings
      // as bool strings.
      xw.WriteAttributeString( "silentinstall", bool.TrueString );

      xw.WriteAttributeString("addremove", "" + settings.ShowAddRemove);
      xw.WriteAttributeString("startmenu", "" + settings.ShowOnStartMenu);
      xw.WriteAttributeString("trayicon", "" + settings.ShowTrayIcon);
      xw.WriteAttributeString("useIEProxy", "" + settings.UsePreconfig );
      // The path attribute is omitted when empty, so the installer falls back to its own default.
      if( !string.IsNullOrEmpty( settings.InstallPath ) )
      {
        xw.WriteAttributeString( "path", settings.InstallPath );
      }

      xw.WriteEndElement();

      // The parameters element is always written, even when AdditionalParams is empty.
      xw.WriteElementString( "parameters", settings.AdditionalParams );

      xw.WriteEndElement();
      xw.Close();
      sw.Close();

      if (!string.IsNullOrEmpty(sCreateDir))
      {
        // A copy is also written as aexnsc.xml when a directory is given; File.CreateText
        // overwrites any existing file.
        using (StreamWriter textFile = File.CreateText(Path.Combine(sCreateDir, "aexnsc.xml")))
        {
          textFile.Write(sw.ToString());
          textFile.Close();
        }
      }

      return sw.ToString();
    }

    #endregion

    #region Utility Functions
    /// <summary>
    /// The outputs start empty and keep whatever was read before an exception, since parse failures
    /// are only logged.
    /// </summary>
    internal static void LoadPackageDataFromXML(string sInstallXML, string sDefaultValue, out string sInstallPath, out string sServerUrl, out StringBuilder sbGateways, out string sParams)
    {
      sServerUrl = string.Empty;
      sInstallPath = string.Empty;
      sParams = string.Empty;
      sbGateways = new StringBuilder();
      try
      {
        XmlDocument doc = new XmlDocument();
        // With a null resolver, external entities and DTD references are not fetched while the XML
        // is loaded.
        doc.XmlResolver = null;
        doc.LoadXml(sInstallXML);
        XmlNode node = doc.DocumentElement;

        if (node != null)
        {
          sServerUrl = XmlUtils.GetXmlNodeText(node, "//nsconnectionProfile/connectionProfile/httpUrl", string.Empty);

          if (string.IsNullOrEmpty(sServerUrl))
          {
            //try https url
            sServerUrl = XmlUtils.GetXmlNodeText(node, "//nsconnectionProfile/connectionProfile/httpsUrl", string.Empty);
          }

          // sDefaultValue is used when neither an http nor an https URL is present, and also as
          // the default install path.
          if (string.IsNullOrEmpty(sServerUrl))
            sServerUrl = sDefaultValue;

          sInstallPath = XmlUtils.GetXmlNodeText(node, "//settings/@path", sDefaultValue);

          // This path is relative to the root element, unlike the "//" searches above, so the
          // gateways are found only when nsconnectionProfile is a direct child of the root.
          XmlNodeList gateways = node.SelectNodes("nsconnectionProfile/connectionProfile/CEM/gateways/gateway");
          if (gateways != null)
          {
            string sTmp, sPort;
            foreach (System.Xml.XmlNode gateway in gateways)
            {
              sTmp = XmlUtils.GetXmlNodeText(gateway, "@name");
              sPort = XmlUtils.GetXmlNodeText(gateway, "@port");
              if (!string.IsNullOrEmpty(sTmp))
              {
                // Gateways are joined with "<br/>" for HTML display, with names HTML-escaped; a
                // gateway without a name is skipped, and its port is left out when empty.
                if (sbGateways.Length != 0)
                  sbGateways.Append("<br/>");

                sbGateways.Append(sTmp.Escaped(EscapeFor.Html));
                if (!string.IsNullOrEmpty(sPort))
                  sbGateways.Append(":" + sPort);
              }
            }
          }

          sParams = XmlUtils.GetXmlNodeText(node, "parameters", string.Empty);
        }
      }
      catch (Exception exc)
      {
        EventLog.ReportException("Failed to parse package XML", exc);
      }
    }

    // Converts a simple wildcard ('*' and '?') filter pattern to a regex
    private static string WildcardToRegex(string pattern)
    {
      // Regex.Escape turns "*" into "\*" and "?" into "\?", and these are then replaced with ".*"
      // and "."; the anchors force a match of the whole string.
      return "^" + Regex.Escape(pattern).
      Replace("\\*", ".*").
      Replace("\\?", ".") + "$";
    }

    //
    // look up the profile that matches the passed URL based on the following algorithm.
    // 
    // we should not use FQDN alone to match URL, instead,
    // we should lookup the profile that
    // 1) fqdn exactly matches the FQDN in the profile
    // 2) URL path exactly matches the URL path in the profile
    // 3) FQDN matches any FQDN pattern in the profile (host name >= profile's FQDN) & URL path matches the profile
    // 4) FQDN & resourceName are both partial match (profile's resource name <= URL)
    //
    internal static ConnectionProfile LookupCorrespondingProfile(string sURL)
    {
      if (string.IsNullOrEmpty(sURL))
        return null;

      try
      {
        Uri uri = new Uri(sURL);
        string sResourceName = uri.PathAndQuery.Trim().ToLower();
        sResourceName = sResourceName.TrimStart('/');
        sResourceName = sResourceName.TrimEnd('/');
        if (string.IsNullOrEmpty(sResourceName))
          return null;

        ConnectionProfile selected = null;
        bool bWildCardMatched = false;

        foreach (Guid profileGuid in ItemHelper.GetItemGuidsByClassAsSet(typeof(ConnectionProfile).GUID))
        {
          bool bMatched = false;

          // The default Notification Server profile is never a candidate, so null means no other
          // enabled profile matched.
          if (profileGuid == Core.NSCommunicationProfileGuid)
            continue;  //ignore default Notification Server profile

          var profile = Item.GetItem<ConnectionProfile>(profileGuid);

          if (!profile.Enabled)
            continue;

          string sFQDN = string.Empty;
          // Only http and https URLs can match; for other schemes sFQDN stays empty and every
          // profile is skipped.
          if (uri.Scheme == System.Uri.UriSchemeHttp)
          {
            if (!profile.HTTPConnection)
              continue;

            sFQDN = profile.HTTP_FQDNs; //http
          }
          else if (uri.Scheme == System.Uri.UriSchemeHttps)
          {
            if (!profile.HTTPSConnection)
              continue;

            sFQDN = profile.HTTPS_FQDNs;
          }

          if (string.IsNullOrEmpty(sFQDN))
            continue;

          string[] sFQDNs = sFQDN.Split(';');
          // Uri.Port returns the scheme default when the URL has no port, so sHostName always ends
          // in ":port".
          string sHostName = uri.Host + ":" + uri.Port;
          bool bWildCardMatch = false;  //indicate URL falls into the wildcard scope of the FQDN
          
          //
          //step 1: check with FQDN first, see whether host name matches any FQDN in the profile
          //

          //
          //in case when the URI's schema is "http", FQDN may not have port specified,
          //ex: uri host is "serverName.SomeDomain.com", in the above if statement we already
          //ruled out HTTPSConnection (must be false), but the FQDN can be
          //szBaseURL = serverName.SomeDomain.Net
          //for this scenario, match with host name only (not include the port)
          //
          foreach (string candidateFQDN in sFQDNs)
          {
            string sTmp = candidateFQDN;
            // A candidate without a port gets the scheme default, 80 for http and 443 for https,
            // so "host" compares equal to the Uri-built "host:80".
            if (!sTmp.Contains(":"))
              sTmp += (":" + (uri.Scheme == System.Uri.UriSchemeHttp ? "80" : "443"));

            if (String.Compare(sTmp, sHostName, StringComparison.OrdinalIgnoreCase) == 0)
            {
              bMatched = true;
              break;
            }

            //
            //wildcard match (step 3.2)
            //
            if (Regex.IsMatch(sHostName, WildcardToRegex(sTmp), RegexOptions.IgnoreCase))
            {
              bWildCardMatch = true;
              bMatched = true;
              break;
            }
          }

          if (bMatched)  //so far so good
          {
            //profile's resource name
            string sResource = profile.ResourceFraction.TrimStart('/');
            sResource = sResource.TrimEnd('/').ToLower();

            //check step 2: full URL match?
           
            if (String.Compare(sResourceName, sResource, StringComparison.OrdinalIgnoreCase) == 0 && !bWildCardMatch)
            {
              //stop searching, found exact match 
              return profile;
            }
            
            //
            //step 3: partial URL match starts here
            //
            //FQDN matched, URL is more specific than resourceName eg FQDN =localhost/profile, URL=localhost/profile/xx.exe
            //
            bMatched = sResourceName.StartsWith(sResource);
            if (bMatched)
            {
              //now we have to find the most specific (longest string) profile resource part
              if( selected == null || selected.ResourceFraction.Length < profile.ResourceFraction.Length )
              {
                selected = profile;
                bWildCardMatched = bWildCardMatch; //needed in case the resource level is same
              }
              else if (selected.ResourceFraction.Length == profile.ResourceFraction.Length)
              {
                // On equal length an exact host match beats a wildcard host match; between two
                // candidates of the same kind the first one enumerated is kept.
                if (bWildCardMatched && !bWildCardMatch)
                {
                  selected = profile;
                  bWildCardMatched = false;
                }
              }
            }
          }
        }

        return selected;
      }
      catch (Exception exc)
      {
        // Any failure, including an unparsable URL, is logged and ends in null rather than being
        // thrown.
        EventLog.ReportException("Failed to locate server connection profile matching to passed URL:" + sURL, exc);
      }

      return null;
    }

    #endregion
  }
}
