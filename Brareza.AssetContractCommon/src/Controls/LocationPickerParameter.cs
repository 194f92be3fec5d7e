/*
 * Location-specific resource picker parameter that reuses the base resource picker and pins its
 * resource type to one fixed GUID on both load and save. Its type name, description and display
 * text are constant strings, and the constructor fills m_displayString from the localized
 * resources.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Controls
{
    [Serializable]
    [Guid("cfd85fe7-f1ba-4457-9cbc-db68e0aefb56")]
    public class LocationPickerParameter : ResourcePickerParameter
    {
        public LocationPickerParameter()
            : base()
        {
            LocationPickerParameterStrings ress = new LocationPickerParameterStrings();
            
            m_displayString = ress.DISPLAYSTRING;
        }

        public override string ParameterType
        {
            get
            {
                return "Location Picker";
            }
        }

        public override string ParameterTypeDescription
        {
            get
            {
                return "Location Picker";
            }
        }

        public override string DisplayString
        {
            get
            {
                return "LocationPickerParameter Display String";
            }
        }

        private static readonly Guid LOCATION_GUID = new Guid("834BC951-D70F-48F4-9E8E-D7E32C68788D");

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Runs after the base read, so any resource type GUID stored in the XML is replaced.
            ResourceTypeGuid = LOCATION_GUID;
        }

        protected override void ToXmlContent(XmlWriter xw)
        {
            // Set before the base writes, so the saved XML always carries the location type.
            ResourceTypeGuid = LOCATION_GUID;
            base.ToXmlContent(xw);
        }
    }
}
