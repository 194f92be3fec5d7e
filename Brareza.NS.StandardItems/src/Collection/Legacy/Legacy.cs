/*
 * Reads legacy collection XML into plain objects with XmlSerializer and decides which of the
 * collections can be converted. LegacyCollection is the root element. Its Configuration holds the
 * SQL query, the parameters and the machine members, and MappedTo holds a type/key pair. Each
 * field's XML element or attribute name comes from its Xml attribute. The static constructor
 * builds one shared serializer. That serializer logs unknown attributes and elements as
 * information under "LegacyConvert" instead of failing on them. IsConvertable then matches
 * TemplateGUID against fixed groups of template Guids to choose which collections go forward.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Query.Legacy;
using Brareza.NS.Messaging;
using Brareza.NS.Installation;
using Brareza.NS.StandardItems.Messaging;
using Brareza.NS.StandardItems.Reporting;
using Brareza.NS.StandardItems.Policies;

namespace Brareza.NS.StandardItems.Collection.Legacy
{
    #region Base Collection classes
    // simple XML data collection
    [Guid("ffc08e04-1498-448a-be9b-e7ac187ee9de")]
    [XmlRoot("Collection")]
    [Obsolete("Legacy code")]
    public class LegacyCollection
    {
        /// <summary>
        /// Template Guids that IsConvertable rejects quietly, without any log entry.
        /// </summary>
        private Guid DsMappedGroup = new Guid("{D41D74BC-B899-43A8-99FC-6C01B4B530B6}");
        private Guid AD1 = new Guid("{E969AAD3-5B9F-466B-80C7-B1F2F0CD5EDB}");
        private Guid AD2 = new Guid("{4C24930A-B604-46D6-A6CB-08C2994DA673}");
        private Guid WinNTMapped1 = new Guid("{AC426E90-34E3-499A-B531-8B0B14A9DB59}");
        private Guid WinNTMapped2 = new Guid("{83DD5340-EFF8-4488-BC7A-CE567244B728}");  
      
        /// <summary>
        /// IsConvertable accepts this template Guid and the next two as convertible.
        /// </summary>
        private Guid DefaultCollection = new Guid("{6E920950-2C61-44A0-A82B-6B36F566EAD3}");
        private Guid StaticCollection = new Guid("{FD9A3FB9-D39B-489C-ABC7-0B4B9019627D}");
        private Guid SMSCollection =new Guid("{C57D58CE-8125-4CE8-9226-501BB9322D35}");
        /// <summary>
        /// IsConvertable rejects this template Guid but writes an error entry first.
        /// </summary>
        private Guid AssetCollection = new Guid("{36B727CE-B118-4B21-9E07-9ADC0E6C59B2}");

        /// <summary>
        /// Public and static, so every user shares the one instance that the static constructor
        /// wires to the unknown-content handlers.
        /// </summary>
        public static XmlSerializer LegacyCollectionXmlSerializer;

        /// <summary>
        /// Read from an attribute on the root element and kept as a raw string; nothing here parses
        /// it into a bool or a date.
        /// </summary>
        [XmlAttribute("updateable")]
        public String updateable;
        
        [XmlAttribute("updated")]
        public String updated;
        
        /// <summary>
        /// Has no Xml attribute, so it is serialized as a child element named after the field.
        /// </summary>
        public String	Name;
        public	String	Manufacturer;
        public	String	Version;
        public	String	Type;
        
        // only available in Enhanced/Infocenter database
        // stored as Enhanced.APIConfigServerConnectionInfo.FieldsXML1
        public string[] TemplateVersion;
        public	String	Description;

        /// <summary>
        /// Nested element holding the query, the SQL parameters and the member list that
        /// ConfigurationType describes.
        /// </summary>
        public	ConfigurationType	Configuration;
        public	Guid				GUID;
        public  Guid                TemplateGUID;
        public  Guid                SolutionGroupGUID;
        public  Guid                SolutionGUID;
        public  String              Enabled;
        
        public  MappedToType        MappedTo;
        
        /// <summary>
        /// Builds one line with the attribute's name, value and position and the whole owning
        /// document, then logs it as information so deserialization carries on.
        /// </summary>
        static private void Serializer_UnknownAttribute(object sender,XmlAttributeEventArgs e) 
        {
            String InvalidXMLString = string.Format("Unknown Attribute:'{0}' value:'{1}' LineNumber:{2} LinePosition:{3} Sender:{4} OuterXml:'{5}' Object:'{6}' DocumentXml:'{7}'", 
            e.Attr.Name,
            e.Attr.InnerXml,
            e.LineNumber, 
            e.LinePosition, 
            sender, 
            e.Attr.OuterXml,
            e.ObjectBeingDeserialized.ToString(),
            e.Attr.OwnerDocument.OuterXml);
            EventLog.ReportInfo(InvalidXMLString, "LegacyConvert");
        }
        static private void Serializer_UnknownElement(object sender, XmlElementEventArgs e) 
        {
            String InvalidXMLString = string.Format("\nUnknown Elemement:'{0}' value:'{1}' LineNumber: '{2}' LinePosition: '{3}' Sender: '{4}' OuterXml: '{5}'  Object: '{6}' DocumentXml: '{7}'",
             e.Element.Name , 
            e.Element.InnerXml,
            e.LineNumber, 
            e.LinePosition, 
            sender, 
            e.Element.OuterXml,
            e.ObjectBeingDeserialized.ToString(),
            e.Element.OwnerDocument.OuterXml
            );
            EventLog.ReportInfo(InvalidXMLString ,"LegacyConvert");
        }

        /// <summary>
        /// Runs once, before the type is first used, so the serializer and both handlers exist
        /// before any code reads the static field.
        /// </summary>
        static LegacyCollection()
        {
            LegacyCollectionXmlSerializer = new XmlSerializer(typeof(LegacyCollection));
            LegacyCollectionXmlSerializer.UnknownAttribute += new XmlAttributeEventHandler(Serializer_UnknownAttribute);
            LegacyCollectionXmlSerializer.UnknownElement += new XmlElementEventHandler(Serializer_UnknownElement);
        }

        public bool IsConvertable
        {
            get
            {
                // Checks run in order. Directory and NT mapped templates return false without
                // logging. The asset template returns false with an error. The three listed
                // collection templates return true. Anything else, including an empty
                // TemplateGUID, is logged as unknown and returns false.
                if (TemplateGUID == DsMappedGroup
                     || TemplateGUID == AD1
                     || TemplateGUID == AD2
                     || TemplateGUID == WinNTMapped1
                     || TemplateGUID == WinNTMapped2)
                {
                    return false;
                }
                else if (TemplateGUID == AssetCollection)
                {
                    EventLog.ReportError("Asset collections conversion not yet implemented " + Name + " Guid: " + GUID.ToString() + " TemplateGuid" + TemplateGUID.ToString(), "LegacyConvert/IsConvertable");
                    return false;
                }
                else if (TemplateGUID == DefaultCollection
                     || TemplateGUID == StaticCollection
                     || TemplateGUID == SMSCollection)
                {
                    return true;
                }

                EventLog.ReportError("Unknown Collection type, Ignoring. Collection Name: " + Name + " Guid: " + GUID.ToString() + " TemplateGuid" + TemplateGUID.ToString(), "LegacyConvert/IsConvertable");
                return false;
            }
        }

        /// <summary>
        /// Marked obsolete with the error flag set, so any call fails to compile; the body does
        /// nothing.
        /// </summary>
        [Obsolete("This method is obsolete. Upgrading from NS 5.5 is no longer supported.", true)]
        public void AddStaticMembers( ResourceCollection newCollection ){}

    }
    #endregion

    #region TableQuery
    // simple XML data collection
    [XmlRoot("TableQuery")]
    [Obsolete("Legacy code")]
    public class TableQuery
    {
        [XmlAttribute("method")]
        public String method;
    }
    #endregion

	#region MachineNode
	// simple XML data collection
	[XmlRoot("Machine")]
    [Obsolete("Legacy code")]
	public class MachineNode
	{
		/// <summary>
		/// Parsed as a 32-bit integer, so a non-numeric id attribute makes deserialization fail.
		/// </summary>
		[XmlAttribute("id")]
		public Int32 id;
	}
	#endregion

	#region MappedToType
	// simple XML data collection
	[XmlRoot("MappedTo")]
    [Obsolete("Legacy code")]
	public class MappedToType
	{
		[XmlAttribute("type")]
		public String type;

		[XmlAttribute("key")]
		public String key;
	}
	#endregion

	#region ConfigurationType
    [Obsolete("Legacy code")]
	public class ConfigurationType
	{
            /// <summary>
            /// SqlParam elements become Param objects and FilterOperator elements become
            /// FilterOperator objects in the same list, in document order.
            /// </summary>
            [XmlArray("SqlParams")]
            [XmlArrayItem("SqlParam", typeof(Param))]
            [XmlArrayItem("FilterOperator", typeof(FilterOperator))]
            public ArrayList SqlParams;

			/// <summary>
			/// Backing field for Members.
			/// </summary>
			private ArrayList members;
			[XmlElement("SqlQuery")]
			public SqlQueryType query;

			[XmlElement("ResourceType")]
			public string ResourceType;

			[XmlElement("DBServer")]
			public string DBServer;

			[XmlElement("DBName")]
			public string            DBName;

			[XmlElement("DistinguishedName")]
			public object            DistinguishedName;

            /// <summary>
            /// The CollectionMembers element wraps Machine elements, and each one becomes a
            /// MachineNode holding its numeric id attribute.
            /// </summary>
            [XmlArray("CollectionMembers")]
            [XmlArrayItem("Machine", typeof(MachineNode))]
            public ArrayList Members
            {
                get { return members; }
                set { members = value; }
            }
	}
    #endregion
}
