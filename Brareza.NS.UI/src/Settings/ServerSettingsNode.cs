namespace Brareza.NS.UI.Settings
{
  using System.Runtime.InteropServices;
  using System.Xml;
  using Brareza.NS.Installation;
  using Brareza.NS.Serialization;
  using Brareza.Diagnostics;
  using Brareza.Diagnostics.Utility;
  using Brareza;
  using Brareza.NS.StandardItems;
  using Brareza.NS.Configuration;

  /// <summary>
  /// Provides the data structures and methods needed to expose the Server Settings to the BrireRen UI.
  /// </summary>
  /// <remarks>
  /// A tree node can be considered a conceptual wrapper around a container in the folder structure displayed
  /// in the UI.  Use tree nodes to group a set of items with some related purpose.  Tree nodes can have
  /// multiple values associated with them.  Tree node values are simple string based key/value pairs.  Tree
  /// nodes can contain other tree nodes providing the grouping capabilities of tree nodes. Tree nodes were
  /// introduced in Brareza NS 7.0 in lieu of treenode properties which were available in 6.x
  /// </remarks>
  [Guid("4B82FC4D-A353-4950-9326-077684754FF9")]
  public class ServerSettingsNode : Brareza.NS.ItemManagement.TreeNode
  {
    /// <summary>
    /// Called when this item is to be exported as an XML document fragment.
    /// </summary>
    /// <param name="xmlBuilder">The builder to use when generating the document fragment.</param>
    protected override void OnExport(XmlTextWriter xmlBuilder)
    {
      base.OnExport(xmlBuilder);
      if (Brareza.NS.Serialization.SerializationContext.IsScope(SerializationScope.Copy))
      {
        xmlBuilder.WriteStartElement("Mail");

        //export the smtp settings
        SMTPSettings settings = new SMTPSettings();

        xmlBuilder.WriteElementString("SMTPFromName", settings.SMTPFromName.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPPassword", Brareza.NS.Configuration.Core.Settings["SMTPPassword"].ToString());
        xmlBuilder.WriteElementString("SMTPFromAddress", settings.SMTPFromAddress.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPServer", settings.SMTPServer.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPUsername", settings.SMTPUsername.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPEnableSsl", settings.SMTPEnableSsl.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPPort", settings.SMTPPort.ToString(System.Globalization.CultureInfo.InvariantCulture));
        xmlBuilder.WriteElementString("SMTPTimeout", settings.SMTPTimeout.ToString(System.Globalization.CultureInfo.InvariantCulture));

        xmlBuilder.WriteEndElement();

        //export the logging settings
        xmlBuilder.WriteStartElement("Logging");

        Brareza.NS.Configuration.LoggingConfiguration loggingConfig = new LoggingConfiguration();

        xmlBuilder.WriteElementString("Severities", loggingConfig.Severities.ToString(System.Globalization.CultureInfo.InvariantCulture));

        xmlBuilder.WriteEndElement();

        //export the proxy settings
        xmlBuilder.WriteStartElement("Proxy");
        xmlBuilder.WriteElementString("CustomWebProxyEnabled", Brareza.NS.Configuration.Core.Settings["CustomWebProxyEnabled"].ToString());
        xmlBuilder.WriteElementString("CustomWebProxyAddress", Brareza.NS.Configuration.Core.Settings["CustomWebProxyAddress"].ToString());
        xmlBuilder.WriteElementString("CustomWebProxyByPassOnLocalAddresses", Brareza.NS.Configuration.Core.Settings["CustomWebProxyByPassOnLocalAddresses"].ToString());
        xmlBuilder.WriteElementString("CustomWebProxyCredentialUser", Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialUser"].ToString());
        xmlBuilder.WriteElementString("CustomWebProxyCredentialDomain", Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialDomain"].ToString());
        xmlBuilder.WriteElementString("CustomWebProxyCredentialPassword", Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialPassword"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyEnabled", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyEnabled"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyHost", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyHost"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyPort", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyPort"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyUserName", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyUserName"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyPassword", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyPassword"].ToString());
        xmlBuilder.WriteElementString("CustomFTPProxyType", Brareza.NS.Configuration.Core.Settings["CustomFTPProxyType"].ToString());
        xmlBuilder.WriteEndElement();

        // export the distribution settings
        xmlBuilder.WriteStartElement("Distribution");
        xmlBuilder.WriteElementString("PkgSvrDPCUsesACC", Brareza.NS.Configuration.Core.Settings.GetBool("PkgSvrDPCUsesACC", false).ToString());
        xmlBuilder.WriteElementString("DistPointUserName", Brareza.NS.Configuration.Core.Settings["DistPointUserName"].ToString());
        xmlBuilder.WriteElementString("DistPointPassword", Brareza.NS.Configuration.Core.Settings["DistPointPassword"].ToString());
        xmlBuilder.WriteEndElement();
      }
    }

    /// <summary>
    /// Called when this item is loading from an XML document fragment using the
    /// <see cref="TreeNode.FromXml(XmlNode, ItemXmlFormat)">FromXml</see> method.
    /// </summary>
    /// <remarks>
    /// This method is used to do custom initialization from Xml.  The FromXml method
    /// initializes common fields but can't set custom fields in subclasses.  If your
    /// class overrides FromXml to setup custom fields, do not call this method.
    /// </remarks>
    /// <param name="itemNode">Xml node containing the document fragment to build the TreeNode from.</param>
    protected override void OnImport(XmlNode itemNode)
    {
      base.OnImport(itemNode);

      //Only import the data if this is a 'copy' operation.
      if (Brareza.NS.Serialization.SerializationContext.IsScope(SerializationScope.Copy))
      {
        //Import Mail Settings
        XmlNode mailNode = itemNode.SelectSingleNode("Mail");
        if (mailNode != null)
        {
          SMTPSettings settings = new SMTPSettings { SMTPFromName = XmlHelper.GetChild(mailNode, "SMTPFromName"), 
            Password = XmlHelper.GetChild(mailNode, "SMTPPassword"),
            SMTPFromAddress = XmlHelper.GetChild(mailNode, "SMTPFromAddress"), 
            SMTPServer = XmlHelper.GetChild(mailNode, "SMTPServer"), 
            SMTPUsername = XmlHelper.GetChild(mailNode, "SMTPUsername"),
            SMTPEnableSsl = XmlHelper.GetChildBool(mailNode, "SMTPEnableSsl")
          };

          settings.SMTPPort = XmlHelper.GetChildInt(mailNode, "SMTPPort", settings.SMTPPort);
          settings.SMTPTimeout = XmlHelper.GetChildInt(mailNode, "SMTPTimeout", settings.SMTPTimeout);
        }
        //Import Logging Settings
        XmlNode loggingNode = itemNode.SelectSingleNode("Logging");
        if (loggingNode != null)
        {
          Brareza.NS.Configuration.LoggingConfiguration settings = new LoggingConfiguration();
          settings.Severities = XmlHelper.GetChildInt(loggingNode, "Severities", settings.Severities);
        }
        //Import Proxy Settings
        XmlNode proxyNode = itemNode.SelectSingleNode("Proxy");
        if (proxyNode != null)
        {
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyEnabled"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyEnabled");
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyAddress"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyAddress");
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyByPassOnLocalAddresses"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyByPassOnLocalAddresses");
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialUser"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyCredentialUser");
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialDomain"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyCredentialDomain");
          Brareza.NS.Configuration.Core.Settings["CustomWebProxyCredentialPassword"] = XmlHelper.GetChild(proxyNode, "CustomWebProxyCredentialPassword");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyEnabled"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyEnabled");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyHost"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyHost");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyPort"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyPort");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyUserName"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyUserName");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyPassword"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyPassword");
          Brareza.NS.Configuration.Core.Settings["CustomFTPProxyType"] = XmlHelper.GetChild(proxyNode, "CustomFTPProxyType");
        }
        //Import Distribution settings
        XmlNode distNode = itemNode.SelectSingleNode("Distribution");
        if (distNode != null)
        {
          Brareza.NS.Configuration.Core.Settings["PkgSvrDPCUsesACC"] = XmlHelper.GetChild(distNode, "PkgSvrDPCUsesACC");
          Brareza.NS.Configuration.Core.Settings["DistPointUserName"] = XmlHelper.GetChild(distNode, "DistPointUserName");
          Brareza.NS.Configuration.Core.Settings["DistPointPassword"] = XmlHelper.GetChild(distNode, "DistPointPassword");
        }
      }
    }

    /// <summary>
    /// Gets the dependent items.
    /// </summary>
    /// <returns></returns>
    public override Brareza.Common.GuidCollection GetDependentItems()
    {
      Brareza.Common.GuidCollection result = base.GetDependentItems();
      result.Add(NSLogArchiveScheduledItem.SingletonItemGuid);
      return result;
    }
  }
}
