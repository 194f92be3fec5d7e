/*
 * Treats the DuplicateUserMergeOptions enum as a task parameter type. It stores the value in XML
 * under its enum name and reads it back from that name.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using static Brareza.AssetContractCommon.Settings.DuplicateUserMerge;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
    [Guid("330309df-8a57-43e0-92c6-cbd3ad312b32")]
    public class UserMergeOption : BasePropertyDisplayType, IAssetDisplayType
  {
        BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(UserMergeOption));
    public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
    {
      xmlBuilder.WriteStartElement("parameterValue");
      xmlBuilder.WriteAttributeString("name", name);
      // The cast throws InvalidCastException unless inParamValues is a boxed
      // DuplicateUserMergeOptions.
      DuplicateUserMergeOptions duplicateuser = (DuplicateUserMergeOptions)inParamValues;
      xmlBuilder.WriteAttributeString("value", duplicateuser.ToString());
      xmlBuilder.WriteEndElement();
    }

    public object GenerateInParameterValues(XmlNode itemNode)
    {
        // Enum.Parse here is case-sensitive. It throws ArgumentException for a name that matches
        // no member, and it also accepts a numeric string.
        DuplicateUserMergeOptions duplicateuser = (DuplicateUserMergeOptions)Enum.Parse(typeof(DuplicateUserMergeOptions), itemNode.Attributes["value"].Value);
        return duplicateuser;
    }

    public override Type[] CanConvertFrom
    {
      get { return new Type[] { typeof(DuplicateUserMergeOptions) }; }
    }

    public override object Convert(object from)
    {
        // CanConvertFrom lists only the enum type itself, so the value is passed through
        // unchanged.
        return from;
    }

    public override string DisplayName
    {
        get {  return m_rm.GetString("typename"); }
    }

    public override Type FrameworkType
    {
        get { return typeof(DuplicateUserMergeOptions); }
    }
  }
}
