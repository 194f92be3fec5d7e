/*
 * Keeps one maintenance window schedule as a raw XML string and carries it through the item's own
 * XML and through the client policy sent to agents. OnFromXml captures the first schedule element
 * found below the item node. OnToXml and OnBuildClientConfigXml both write that string back
 * verbatim, so whatever is stored in Windows must already be well-formed XML.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.AgentSettings.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.AgentSettings
{
	[Guid("610E2AD7-E76E-44fb-AD6A-C6E638596325")]
	[Serializable]
	public class MaintenanceWindowItem 
		: ClientConfigMessagingHandlerPolicy
	{
		/// <summary>
		/// Default schedule given to every new item: a daily trigger at 18:00 that runs for 12
		/// hours.
		/// </summary>
		public static string EmptyScheduleXml = @"<schedule start=""2007-11-01"" tz=""Local"">
                <trigger at=""18:00:00"" duration=""12:00:00"" type=""Daily"" months="""" weeks="""" weekdays="""" dates="""" repetition="""" exact=""False"" />
                <modifier type=""Logon"" requireUser=""False"" />
              </schedule>";

		private string m_windows;


		public MaintenanceWindowItem()
		{
			m_windows = EmptyScheduleXml;
		}

		public string Windows
		{
			get { return m_windows; }
			set { m_windows = value; }
		}

		public override void OnBuildClientConfigXml(Guid resourceGuid, XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("ClientPolicy");
			xmlBuilder.WriteAttributeString("agentClsid", "Brareza.MaintenanceWindowAgent");

			// WriteRaw neither escapes nor checks the text, so a malformed Windows value produces
			// malformed policy XML inside the ClientPolicy element.
			xmlBuilder.WriteRaw(m_windows);

			xmlBuilder.WriteEndElement();
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteRaw(m_windows);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			// If no schedule element exists below the item node, the stored window becomes an
			// empty string.
			m_windows = Utilities.XmlUtils.GetNodeOuterXml(itemNode, ".//schedule", "");
		}

		public static List<Guid> FindMaintenanceWindows(Guid resource)
		{
			return DataAccessLayer<MaintenanceWindowsDAL>.Instance.spGetMaintenanceWindowsForResource(resource);
		}

		public override string GetUrl(Hashtable args)
		{
			return "/Brareza/NS/Admin/ClientManagement/MaintenanceWindows.aspx?Guid=" + this.Guid.ToString("B");
		}

        protected override string OnGetTreeNodeImage(ItemManagement.TreeNodeImage treeNodeImage)
		{
			if(Enabled)
				return "/Brareza/images7/icn20MaintenanceWindow.gif";
			else
				return "/Brareza/images7/icn20MaintenanceWindowDisabled.gif"; 
		}
	}
}
