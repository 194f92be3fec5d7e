/*
 * Base of the tickle messages, each sent as one "msg" element whose "type" attribute names a
 * MessageType member. A message has two XML shapes, a plain one and a request one. The non-virtual
 * methods find or write the "msg" element and then call virtual hooks. Subclasses extend these
 * hooks by calling the base first and then adding their own attributes or children. GetMessageType
 * lets a reader read the type before it picks which subclass to build.
 */
using System;
using System.Xml;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal abstract class BaseMessage
	{
		#region Static methods

		internal static MessageType GetMessageType(XmlReader xmlRdr)
		{
			XmlTextReaderHelper.MoveToExpectedNode(xmlRdr, "msg");
			return GetMessageType(xmlRdr.GetAttribute("type"));
		}

		internal static MessageType GetMessageType(string value)
		{
			// Enum.Parse is case-sensitive here and throws on a null, empty or unknown name, so an
			// unexpected type ends in an exception.
			return (MessageType) Enum.Parse(typeof(MessageType), value);
		}

		#endregion

		#region Construction and Destruction

		internal BaseMessage(MessageType messageType)
		{
			MessageType = messageType;
		}
		#endregion

		#region Instance members

		internal MessageType MessageType 
		{ get; private set; }

		internal void FromXml(XmlTextReader xmlRdr)
		{
			// The hooks read attributes of the current element, so the reader must be left on
			// "msg" before they run.
			XmlTextReaderHelper.MoveToExpectedNode(xmlRdr, "msg");
			OnFromXml(xmlRdr);
		}

		internal virtual void OnFromXml(XmlTextReader xmlRdr)
		{
			// The type from the wire replaces the one set by the constructor.
			MessageType = GetMessageType(xmlRdr.GetAttribute("type"));
		}

		internal void ToXml(XmlTextWriter xmlWr)
		{
			xmlWr.WriteStartElement("msg");
			OnToXml(xmlWr);
			xmlWr.WriteEndElement();
		}

		internal virtual void OnToXml(XmlTextWriter xmlWr)
		{
			xmlWr.WriteAttributeString("type", MessageType.ToString());
		}

		internal void FromRequestXml(XmlTextReader xmlRdr)
		{
			XmlTextReaderHelper.MoveToExpectedNode(xmlRdr, "msg");
			OnFromRequestXml(xmlRdr);
		}

		internal virtual void OnFromRequestXml(XmlTextReader xmlRdr)
		{
			MessageType = GetMessageType(xmlRdr.GetAttribute("type"));
		}

		internal void ToRequestXml(XmlTextWriter xmlWr)
		{
			xmlWr.WriteStartElement("msg");
			OnToRequestXml(xmlWr);
			xmlWr.WriteEndElement();
		}

		internal virtual void OnToRequestXml(XmlTextWriter xmlWr)
		{
			xmlWr.WriteAttributeString("type", MessageType.ToString());
		}

		public override string ToString()
		{
			// Renders the plain form. ToRequestString renders the request form the same way.
			return StringBuilderCache.ToXml(ToXml);
		}

		/// <summary>
		/// Short label chosen by a format character. The base ignores the character and returns
		/// only the type name, and subclasses add details for 'L'.
		/// </summary>
		internal virtual string ToString(char type)
		{
			return MessageType.ToString();
		}

		internal virtual string ToRequestString()
		{
			return StringBuilderCache.ToXml(ToRequestXml);
		}

		#endregion
	}
}
