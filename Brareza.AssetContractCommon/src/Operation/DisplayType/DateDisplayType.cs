/*
 * Treats DateTime as a task parameter type: it writes the value to XML, reads it back, and
 * converts strings into dates.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
  [Guid("4822bb4c-95b7-4f7d-b263-6cbadd05c5ec")]
   public class DateDisplayType : BasePropertyDisplayType , IAssetDisplayType
    {
        BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(DateDisplayType));
    public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
    {
      xmlBuilder.WriteStartElement("parameterValue");
      xmlBuilder.WriteAttributeString("name", name);
      // ToShortDateString uses the current culture and drops the time of day.
      // GenerateInParameterValues parses with the current culture too, so a value reads back
      // correctly only under the culture that wrote it.
      xmlBuilder.WriteAttributeString("value", ((DateTime)inParamValues).ToShortDateString());
      xmlBuilder.WriteEndElement();
    }

    public object GenerateInParameterValues(XmlNode itemNode)
    {
      return DateTime.Parse(itemNode.Attributes["value"].Value);
    }

    public override Type[] CanConvertFrom
    {
      get { return new Type[] {typeof(string)}; }
    }

    /// <summary>
    /// Only string input is converted. Any other type throws an ArgumentException that names the
    /// source type and System.DateTime.
    /// </summary>
    public override object Convert(object from)
    {
        string date = from as string;
        if (date != null)
        {
            return DateTime.Parse(date);
        }

      throw new ArgumentException(string.Format("Cannot convert from type \"{0}\" to type \"{1}\""
          , from.GetType().FullName, FrameworkType.FullName));
    }

    public override string DisplayName
    {
        get { return m_rm.GetString("typename"); }
    }


    public override Type FrameworkType
    {
      get { return typeof(System.DateTime); }
    }
  }
}
