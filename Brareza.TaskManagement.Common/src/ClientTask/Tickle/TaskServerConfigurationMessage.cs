/*
 * Message that carries a whole task server configuration inside the "msg" element of its plain XML
 * form.
 */
using System.Xml;
using Brareza.TaskManagement.Common.Configuration;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class TaskServerConfigurationMessage : BaseMessage
	{
		internal TaskServerConfigurationMessage(TaskServerConfiguration tsConfig) : base(MessageType.TaskServerConfiguration)
		{
			TaskServerConfiguration = tsConfig;
		}

		internal TaskServerConfigurationMessage() : base(MessageType.TaskServerConfiguration)
		{
		}

		internal TaskServerConfiguration TaskServerConfiguration { get; set; }


		internal override void OnFromXml(XmlTextReader xmlRdr)
		{
			base.OnFromXml(xmlRdr);
			// Loads the remaining XML from the reader into a document. A new configuration is
			// built from it, replacing any configuration passed to the constructor.
			var xDoc = new XmlDocument();
			xDoc.Load(xmlRdr);
			TaskServerConfiguration = new TaskServerConfiguration();
			TaskServerConfiguration.FromXml(xDoc);
		}

		internal override void OnToXml(XmlTextWriter xmlWr)
		{
			base.OnToXml( xmlWr );
			// TaskServerConfiguration must be set before writing, for example through the first
			// constructor.
			TaskServerConfiguration.ToXml(xmlWr);
		}
	}
}
