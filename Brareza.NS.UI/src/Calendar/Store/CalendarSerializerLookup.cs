using Brareza.NS.Scheduling;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.NS.UI.Calendar.Store
{
    /// <summary>
    /// Used for serializing calendar serializers
    /// </summary>
    public class CalendarSerializerLookup : IXmlSerializable
    {
        /// <summary>
        /// Keyed by each serializer's Guid; Add throws if two registered serializers report the
        /// same Guid.
        /// </summary>
        private Dictionary<Guid, ICalendarSerializer> _serializerDict;

		/// <summary>
		/// Constructor.
		/// </summary>
		public CalendarSerializerLookup()
		{
			// Populate the serializer dictionary with all registered calendar serializers
			_serializerDict = new Dictionary<Guid, ICalendarSerializer>();
			// Filled once when the object is built, so serializers registered later are not
			// listed.
			foreach ( ICalendarSerializer serializer in CalendarSerializerFactory.GetRegisteredCalendarSerializerInstances() )
			{
				_serializerDict.Add( serializer.Guid, serializer );
			}
		}

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			throw new NotSupportedException("The method or operation is not supported.");
		}

		/// <summary>
		/// Only writing is supported; this type cannot be read back through XmlSerializer.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			throw new NotSupportedException("The method or operation is not supported.");
		}

		/// <summary>
		/// Writes the serialized XML for this object instance to the specified XML writer.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml( XmlWriter writer )
		{
			foreach ( Guid guid in this._serializerDict.Keys )
			{
				ICalendarSerializer serializer = this._serializerDict[guid];

				writer.WriteStartElement( "CalendarSerializer" );
				// Writes the GUID of the serializer's class, not the dictionary key, which is the
				// serializer's own Guid property.
				writer.WriteAttributeString( "SerializerClassGuid", serializer.GetType().GUID.ToString() );
				writer.WriteAttributeString( "TypeDisplayNameSingular", serializer.ImportedItemGroupDisplayName );
				writer.WriteAttributeString( "TypeDisplayNamePlural", serializer.ImportedItemGroupDisplayNamePlural );
				writer.WriteAttributeString( "HtmlColorCode", serializer.HtmlColorCode );
				writer.WriteEndElement();
			}
		}
		#endregion
	}
}
