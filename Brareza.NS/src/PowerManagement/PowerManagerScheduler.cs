using System;
using System.Resources;
using System.Xml;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS;


namespace Brareza.NS.PowerManagement
{
	/// <summary>
	/// Item responsible for interfacing with the PowerManager service.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.GuidAttribute("97B5320D-D899-4c26-9743-A04A4A52EEFF")]
	public class PowerManagerScheduler : Item, IItemScheduling
	{
		/// <summary>
		/// Starts empty, so an item that was never loaded schedules a run with no targets.
		/// </summary>
		private GuidCollection m_targetGuidCollection = new GuidCollection();
		private Commands m_eCommands;

		/// <summary>
		/// GUID of the Target oject this power mangement item is applied to.
		/// </summary>
		public GuidCollection TargetGuidCollection
		{
			get { return m_targetGuidCollection; }
			set { m_targetGuidCollection = value; }
		}

		/// <summary>
		/// Power management commands.
		/// </summary>
		public Commands PMCommands
		{
			get { return m_eCommands; }
			set { m_eCommands = value; }
		}

		/// <summary>
		/// Method to persist the item as Xml.
		/// </summary>
		/// <param name="xmlBuilder">Output stream.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("pmGuids");

			foreach (Guid guid in TargetGuidCollection)
			{
				xmlBuilder.WriteStartElement("pmGuid");
			    // Written in lower case so the saved XML is the same for the same targets.
			    xmlBuilder.WriteAttributeString("guid", guid.ToString().ToLower());
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();

			// Stored by enum name. OnFromXml reads it back with Enum.Parse, so renaming a Commands
			// member breaks items that are already saved.
			xmlBuilder.WriteElementString("pmCommands",		PMCommands.ToString());
		}

		/// <summary>
		/// Method to restore from Xml.
		/// </summary>
		/// <param name="itemElem">Xml description of the object.</param>
		protected override void OnFromXml(XmlNode itemElem)
		{
			base.OnFromXml(itemElem);

			// Reset first so that a reload does not keep values from before. If pmCommands is
			// missing, the value stays None.
			PMCommands											= Commands.None;
			TargetGuidCollection.Clear();

			XmlNodeList xmlNodeList								= itemElem.SelectNodes("pmGuids/pmGuid");

			foreach (XmlNode xmlNode in xmlNodeList)
			{
				// Throws if a pmGuid element lacks its guid attribute or holds a malformed guid.
				TargetGuidCollection.Add(
					 new Guid(xmlNode.Attributes.GetNamedItem("guid").Value));
			}

			if (itemElem.SelectSingleNode("pmCommands") != null)
				PMCommands						= (Commands) Enum.Parse(typeof(Commands), itemElem.SelectSingleNode("pmCommands").InnerText);

		}

		/// <summary>
		/// Method to apply this assigned item to object(s).
		/// </summary>
		/// <param name="identifier">Unique identifier the item in this instance of the ACT's database.</param>
		public override void OnSchedule(string identifier)
		{
			EventLog.ReportVerbose(string.Format("OnSchedule called. Identifier={0}", identifier), "PowerManagerScheduler");
			// Starts a run in the background and returns at once. The worker it returns is not
			// kept.
			PowerManager.Interface.RunCommands(TargetGuidCollection, PMCommands);
		}
	}
}
