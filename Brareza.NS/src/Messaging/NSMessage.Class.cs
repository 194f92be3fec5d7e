using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// Base of the server messages: priority, source and creation time, its state as XML (OnToXml/OnFromXml),
	/// and Raise, which hands it to the filters and subscribers bound to its type.
	/// </summary>
	[Serializable]
	[Guid("4B1F0C77-8E2A-4D4B-9C56-2F7A3E1D9B20")]
	public class NSMessage : INSMessage, IRaisableMessage
	{
		private DateTime _createdDate = DateTime.UtcNow;
		private NSMessagePriority _priority = NSMessagePriority.Normal;
		private string _source = string.Empty;

		public NSMessage()
		{
		}

		protected NSMessage(NSMessagePriority priority)
		{
			_priority = priority;
		}

		public DateTime CreatedDate
		{
			get { return _createdDate; }
			set { _createdDate = value; }
		}

		public NSMessagePriority Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}

		public virtual string Source
		{
			get { return _source; }
			set { _source = value ?? string.Empty; }
		}

		public string Xml
		{
			get
			{
				var sb = new StringBuilder();
				using (var writer = new XmlTextWriter(new StringWriter(sb)))
				{
					writer.WriteStartElement("message");
					writer.WriteAttributeString("type", GetType().GUID.ToString("B"));
					writer.WriteAttributeString("priority", ((int)_priority).ToString());
					writer.WriteAttributeString("source", _source);
					writer.WriteAttributeString("createdDate", XmlConvert.ToString(_createdDate, XmlDateTimeSerializationMode.Utc));
					OnToXml(writer);
					writer.WriteEndElement();
				}
				return sb.ToString();
			}
			set
			{
				var doc = new XmlDocument();
				doc.LoadXml(value);
				XmlElement element = doc.DocumentElement;
				int priority;
				if (int.TryParse(element.GetAttribute("priority"), out priority))
					_priority = (NSMessagePriority)priority;
				_source = element.GetAttribute("source");
				if (element.HasAttribute("createdDate"))
					_createdDate = XmlConvert.ToDateTime(element.GetAttribute("createdDate"), XmlDateTimeSerializationMode.Utc);
				OnFromXml(element);
			}
		}

		protected virtual void OnToXml(XmlTextWriter xmlBuilder) { }

		protected virtual void OnFromXml(XmlElement msgNode) { }

		public void Raise()
		{
			NSMessaging.RaiseNSMessage(this);
		}
	}
}
