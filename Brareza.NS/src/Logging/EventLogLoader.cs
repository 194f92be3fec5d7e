/*
 * Reads a whole log file of event elements into memory and copies each event into the NS log data
 * class in one batch. The text is wrapped in an events root because XmlDocument.LoadXml needs a
 * single root element. Each event's attributes and first child become string columns of one
 * DataClassRow tied to the NS resource. The rows reach LoadEvents only after every event has
 * parsed.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using Brareza.Database.DataAccessLayer;

namespace Brareza.NS.Logging
{
	/// <summary>
	/// Summary description for EventLogLoader.
	/// </summary>
	public class EventLogLoader
	{
		public static void LoadEventLogToDB(string logfile)
		{
			using (StreamReader sr = File.OpenText(logfile))
			{
				string line = sr.ReadToEnd();

				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<events>" + line + "</events>");
				Brareza.NS.ResourceManagement.DataClassRows dataRows = new Brareza.NS.ResourceManagement.DataClassRows(false);
				string hostName = string.Empty;

				foreach (XmlNode node in doc.SelectNodes("events/event"))
				{
					// The date is copied as raw text and is never parsed here.
					string date = node.SelectSingleNode("@date").InnerText;
					// Severity, thread and tickCount pass through int.Parse and then back to
					// strings. A non-integer value therefore throws FormatException, and nothing
					// from the file is loaded.
					int severity = int.Parse(node.SelectSingleNode("@severity").InnerText);

					// hostName is the only optional attribute, and resetting it for each event
					// stops one event's host from carrying into the next. Any other missing
					// attribute makes SelectSingleNode return null, and the load throws.
					if (node.SelectSingleNode("@hostName") != null)
					{
						hostName = node.SelectSingleNode("@hostName").InnerText;
					}
					else
					{
						hostName = string.Empty;
					}

					string source = node.SelectSingleNode("@source").InnerText;
					string module = node.SelectSingleNode("@module").InnerText;
					string process = node.SelectSingleNode("@process").InnerText;
					int thread = int.Parse(node.SelectSingleNode("@thread").InnerText);
					int tickCount = int.Parse(node.SelectSingleNode("@tickCount").InnerText);
					// An event with no child node has a null FirstChild, which stops the whole
					// load.
					string message = node.FirstChild.InnerText;

					Brareza.NS.ResourceManagement.DataClassRow dataRow = new Brareza.NS.ResourceManagement.DataClassRow();
					dataRow.ResourceGuid = Brareza.NS.Configuration.Core.NSResourceGuid;
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("DateTime", date));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("Severity", severity.ToString()));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("HostName", hostName.ToString()));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("Source", source));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("Module", module));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("Process", process));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("ThreadId", thread.ToString()));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("TickCount", tickCount.ToString()));
					dataRow.AddColumn(new Brareza.NS.ResourceManagement.DataClassColumn("Message", message));
					dataRows.Add(dataRow);
				}

				Brareza.NS.ResourceManagement.DataClassRowCollection.LoadEvents(Brareza.NS.Configuration.Core.NSLogDataClassGuid, dataRows);
			}
		}
	}
}
