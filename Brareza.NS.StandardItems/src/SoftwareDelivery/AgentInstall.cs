/*
 * Advertisement item for agent installation. Around XML load and save it keeps
 * UseClientDownloadDefaults consistent with MulticastDownload, and for non-default multicast it
 * turns paired -1 speeds into 0. Its saved state wraps the base state in an agentInstall element
 * together with the Guids of collections referenced under the "policyappliestocollection" hint,
 * and OnRestoreState rebuilds those references from that list.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Web;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	[Guid("d922981c-b8e7-40ee-b6bd-1e6cb354c9fe")]
	public class AgentInstall : AdvertisementItem
	{
		public AgentInstall()
		{
			// Every AgentInstall, and so every subclass instance, starts with this inherited flag
			// set to true.
			m_bCheckMsiNotRunning = true;
		}
		
		protected override string OnGetBaseUrl( Hashtable args )
		{
			return "/Brareza/NS/Admin/SoftwareDelivery/AgentInstall.aspx?Guid=" + Guid.ToString();	
		}		
		
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

            // Runs after the base has loaded its values, so the flag read from XML takes
            // precedence: a true flag forces MulticastDownload back to Default.
            if (UseClientDownloadDefaults)
            {
                MulticastDownload = MulticastOption.Default;
            }

            if (MulticastDownload == MulticastOption.Disable)
            {
                UseClientDownloadDefaults = false;
                // Only the pair -1/-1 is rewritten, to 0/0. A single -1 with a different other
                // value is kept.
                if ((MinimumDownloadSpeed == -1) && (MinimumExecutionSpeed == -1))
                {
                    MinimumDownloadSpeed = 0;
                    MinimumExecutionSpeed = 0;
                }
            }
		}
		
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
            // Changes the live object before serializing, so after saving
            // UseClientDownloadDefaults is true exactly when MulticastDownload is Default.
            if (MulticastDownload == MulticastOption.Default)
            {
                UseClientDownloadDefaults = true;
            }
            else
            {
                UseClientDownloadDefaults = false;
                if ((MinimumDownloadSpeed == -1) && (MinimumExecutionSpeed == -1))
                {
                    MinimumDownloadSpeed = 0;
                    MinimumExecutionSpeed = 0;
                }
            }
			
			base.OnToXml(xmlBuilder);
		}
		
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			EventLog.ReportVerbose( string.Format("OnSaveState for Item \"{0}\"", this.Name) );
			// The outer agentInstall element holds the base state and appliesToCollections. The
			// two WriteEndElement calls below close them, inner first.
			xmlBuilder.WriteStartElement("agentInstall");
			base.OnSaveState( xmlBuilder );

			xmlBuilder.WriteStartElement( "appliesToCollections" );
			foreach (ItemReference item in this.References)
			{
				if (item.Hint == "policyappliestocollection")
				{
					// The "B" format writes the Guid in braces. OnRestoreState reads this text
					// back with new Guid.
					xmlBuilder.WriteElementString("collection", item.ChildItemGuid.ToString("B") );
				}
			}

			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteEndElement();
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			string itemIconPath = "/Brareza/images7/BrarezaAgentUpgradeInstall.png";
			return itemIconPath;
		}

		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			EventLog.ReportVerbose( string.Format("OnRestoreState for Item \"{0}\"", this.Name) );
			base.OnRestoreState(restoreXmlElement);
			// Expects the appliesToCollections element that OnSaveState writes.
			XmlNode appliestoCollectionsNode = restoreXmlElement.SelectSingleNode("appliesToCollections");
			// Clears the existing references with this hint first, so a restore replaces the
			// collection list rather than merging into it. Malformed Guid text makes new Guid
			// throw part way through.
			this.References.ClearReferences("policyappliestocollection");
			foreach (XmlNode collectionNode in appliestoCollectionsNode.ChildNodes)
			{
				this.References.Add(new Guid(collectionNode.InnerText), "policyappliestocollection", ItemReferenceType.RelatedChild);
			}
		}
	}
}
