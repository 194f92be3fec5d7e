/*
 * Exposes two session-enabled web methods for a selector tree. One builds the tree XML from query
 * strings and a permission GUID list. The other returns localised names for a comma-separated list
 * of item GUIDs as CSV text. Any exception in either method is passed to
 * BrireRenSoapException.Throw with its message and the request URL.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.Services;
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Controls
{
  [WebService(Namespace="http://www.vendor.example/XmlWebServices", Description="Selector Tree Web Service")]
  [System.Runtime.InteropServices.Guid("08d2f624-7cdc-40b4-8114-43caa0598e78")]
  public class SelectorTreeWebService : System.Web.Services.WebService
  {

    [WebMethod(EnableSession = true)]
    public string GetSelectorTreeXml(string includeAllQuery, string rootSql, string excludeQuery, 
      string permissions, bool hideEmptyFolders, bool alwaysHideEmptyFolders)
    {
      string treeXml = "";

      try
      {
        GuidCollection permissionsGuids = new GuidCollection();
        // Example: "'G1%20G2'" loses its outer quotes, becomes "G1 G2" and splits into two GUID
        // strings. Empty pieces from repeated spaces are skipped, and a malformed GUID throws
        // FormatException into the catch.
        string permissionsCleaned = permissions.Trim(new char[] { '\'' });
        permissionsCleaned = permissionsCleaned.Replace("%20"," ");
        string[] permissionsStrings = permissionsCleaned.Split( ' ' );
        foreach( string permissionsString in permissionsStrings )
        {
          if( permissionsString.Length > 0 )
          {
            permissionsGuids.Add( new Guid( permissionsString ) );
          }
        }

        treeXml = SelectorTree.BuildSelectorTreeXml( includeAllQuery, rootSql, excludeQuery, permissionsGuids, 
        hideEmptyFolders, alwaysHideEmptyFolders);
      }
      catch( Exception ex )
      {
        BrireRenSoapException.Throw( "GeneralFailure", ex.Message, Context.Request.Url.AbsoluteUri, ex );
      }
      return treeXml;      
    }

    [WebMethod(EnableSession = true)]
    public string GetLocalisedItemNames(string itemGuidsString) 
    {
      StringBuilder csv = new StringBuilder();

      try
      {
        Hashtable items = new Hashtable();
        GuidCollection guidColl = new GuidCollection();

        // Empty entries such as the middle of "A,,B" are skipped. A repeated GUID makes
        // Hashtable.Add throw, which ends up in the catch.
        foreach( string itemGuid in itemGuidsString.Split(','))
        {
          if (itemGuid != string.Empty)
          {
            Guid guid = new Guid(itemGuid);
            guidColl.Add(guid);
            items.Add(guid, string.Empty);
          }
        }


        // The table goes by ref, prefilled with empty names for each requested GUID.
        ItemHelper.GetLocalisedItemNames(ref items);

        // Walks the ordered collection, not the hashtable, so output lines keep the caller's
        // order. GUIDs no longer in the table are left out.
        foreach( Guid guid in guidColl )
        {
          if( items.ContainsKey( guid ) )
          {
            // Each line is the braced GUID, a comma, the name and CRLF.
            csv.AppendFormat( "{0},{1}\r\n", guid.ToString("B"), items[guid].ToString() );
          }
        }
      }
      catch( Exception ex )
      {
        BrireRenSoapException.Throw( "GeneralFailure", ex.Message, Context.Request.Url.AbsoluteUri, ex );
      }
      return csv.ToString();
    }

  }
}
