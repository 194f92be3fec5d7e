/*
 * Communication-check request that adds an optional "stats" child of raw XML statistics to the
 * resource GUID written by SimpleMessage. The statistics are read as inner XML and written back
 * unescaped with WriteRaw, so the text must already be well-formed XML.
 */
using System;
using System.Xml;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class CommunicationCheckMessage : SimpleMessage
	{
		internal CommunicationCheckMessage() : base(MessageType.CommunicationCheck)
		{
		}

        internal const string StatisticsNodeName = "stats";

        internal string Statistics {get; set;}

		internal override void OnFromRequestXml(XmlTextReader xmlRdr)
		{
			base.OnFromRequestXml(xmlRdr);
		    // When the helper reports no "stats" element, Statistics keeps its earlier value.
		    if (XmlTextReaderHelper.MoveToExpectedNodeNE(xmlRdr, StatisticsNodeName))
		    {
                Statistics = xmlRdr.ReadInnerXml();
		    }
		}

		internal override void OnToRequestXml(XmlTextWriter xmlWr)
		{
			base.OnToRequestXml(xmlWr);
		    // Null or empty statistics produce no "stats" element at all.
		    if (!String.IsNullOrEmpty(Statistics))
		    {
                xmlWr.WriteStartElement(StatisticsNodeName);
                xmlWr.WriteRaw(Statistics);
                xmlWr.WriteEndElement();
		    }
		}
	}
}
