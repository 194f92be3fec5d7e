using System;
using System.Xml;
using System.Drawing;

namespace Brareza.Diagnostics.Utility
{
  /// <summary> Static common methods for XML </summary>
  public static class XmlHelper
  {
    /// <summary> Insert element into doc+parent </summary>
    public static XmlNode AppendChild( XmlDocument doc, XmlNode root, string name, object val )
    {
      // When val is null the element is still added, but it stays empty with no text.
      XmlElement node = doc.CreateElement( name );
      if ( val != null ) {
        node.InnerText = StringOps.ToString( val );
      }
      root.AppendChild ( node );
      return node;
    }

    /// <summary> Wrapper to appendchild that deduces doc. </summary>
    public static XmlNode AppendChild( XmlNode root, string name, object val )
    {
      return AppendChild( root.OwnerDocument, root, name, val );
    } 

    /// <summary> set Attribute explicitly </summary>
    public static void SetAttribute( XmlDocument oDoc, XmlNode oNode, string sName, object oValue )
    {
      string sValue = oValue != null ? Convert.ToString ( oValue ) : string.Empty;
      // A null or empty value leaves the node untouched. An existing attribute keeps its old value
      // and is not removed, so setting "" on an attribute holding "x" leaves "x".
      if ( !string.IsNullOrEmpty ( sValue ) ) {
        XmlAttribute oAttr = oNode.Attributes [ sName ];
        if ( oAttr == null ) {
          oAttr = oDoc.CreateAttribute ( sName );
          oNode.Attributes.Append ( oAttr );
        }
        oAttr.Value = sValue;
      }
    }

    /// <summary> set Attribute explicitly </summary>
    public static void SetAttr ( XmlNode node, string name, object val )
    {
      SetAttribute ( node.OwnerDocument, node, name, val );
    }

    /// <summary> Get attribute value or empty string </summary>
    public static string GetAttr ( this XmlNode oNode, string sName )
    {
      return GetAttr ( oNode, sName, string.Empty );
    }

    /// <summary> Get attribute value or default </summary>
    public static string GetAttr ( this XmlNode oNode, string sName, string sDefault )
    {
      // Nodes with no attribute collection, such as text nodes, fall back to the default instead
      // of throwing.
      XmlAttribute oAttr = ( oNode.Attributes != null ) ? oNode.Attributes [ sName ] : null;
      // An empty attribute counts as missing, so <a b=""/> returns sDefault.
      if ( oAttr != null && oAttr.Value != string.Empty ) {
        return oAttr.Value;
      } else {
        return sDefault;
      }
    }

    /// <summary> Get bool attribute with default. </summary>
    public static bool GetAttrBool ( XmlNode oNode, string sName, bool bDefault )
    {
      // A missing or empty attribute reaches Str2Bool as an empty string.
      string sVal = GetAttr ( oNode, sName );
      return BoolOps.Str2Bool ( sVal, bDefault );
    }

    /// <summary> Get bool attribute. </summary>
    public static bool GetAttrBool ( XmlNode oNode, string sName )
    {
      return GetAttrBool ( oNode, sName, false );
    }

    /// <summary> Get int attribute with default. </summary>
    public static int GetAttrInt ( XmlNode oNode, string sName, int nDefault )
    {
      return IntOps.Str2Int( GetAttr ( oNode, sName ), nDefault);
    }

    /// <summary>  set attribute with hex color </summary>
    public static void SetAttr(XmlNode oNode, string sName, Color co)
    {
      // Colors are stored as hex text so GetAttr with a Color default can read them back.
      SetAttr(oNode, sName, ColorOps.ToHexString(co));
    }

    /// <summary> Get hex color with default. </summary>
    /// <returns> Value or default </returns>
    public static Color GetAttr ( XmlNode oNode, string sName, Color def )
    {
      string s = GetAttr ( oNode, sName, string.Empty );
      // An absent or empty attribute is passed on as an empty string, and ToColor decides between
      // the parsed value and def.
      return ColorOps.ToColor ( s, def );
    }

    /// <summary> Guid attribute, or Guid.Empty when missing or not a guid. </summary>
    public static Guid GetAttrGuid ( XmlNode oNode, string sName )
    {
      return GetAttrGuid ( oNode, sName, Guid.Empty );
    }

    /// <summary> Guid attribute, or the default when missing or not a guid. </summary>
    public static Guid GetAttrGuid ( XmlNode oNode, string sName, Guid gDefault )
    {
      return GuidOps.Str2Guid ( GetAttr ( oNode, sName ), gDefault );
    }

    /// <summary> Text of the named child element, or the default when there is none. </summary>
    public static string GetChild ( XmlNode oNode, string sName, string sDefault )
    {
      XmlNode child = ( oNode != null ) ? oNode.SelectSingleNode ( sName ) : null;
      return ( child != null ) ? child.InnerText : sDefault;
    }

    /// <summary> Text of the named child element, or empty string. </summary>
    public static string GetChild ( XmlNode oNode, string sName )
    {
      return GetChild ( oNode, sName, string.Empty );
    }

    public static int GetChildInt ( XmlNode oNode, string sName, int nDefault )
    {
      return IntOps.Str2Int ( GetChild ( oNode, sName, null ), nDefault );
    }

    public static bool GetChildBool ( XmlNode oNode, string sName, bool bDefault )
    {
      return BoolOps.Str2Bool ( GetChild ( oNode, sName, null ), bDefault );
    }

    public static bool GetChildBool ( XmlNode oNode, string sName )
    {
      return GetChildBool ( oNode, sName, false );
    }

    public static Guid GetChildGuid ( XmlNode oNode, string sName )
    {
      return GuidOps.Str2Guid ( GetChild ( oNode, sName, null ), Guid.Empty );
    }

    /// <summary> Parses the text into a new document; with bThrow false, bad xml gives null instead of an exception. </summary>
    public static XmlDocument LoadXml ( string sXml, bool bThrow )
    {
      var doc = new XmlDocument ( );
      try {
        doc.LoadXml ( sXml );
      } catch ( XmlException ) {
        if ( bThrow ) throw;
        return null;
      }
      return doc;
    }
  } 
} // end of namespace 
