/*
 * Management item that holds display-as rules as a raw XML fragment rooted at <displayAs>. It
 * writes the fragment verbatim into the item XML and reads back the outer XML of the displayAs
 * child. On import it leaves existing rules alone: if the stored item state already has
 * displayAs/stringSetting nodes, the import is skipped.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;

using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.Settings
{
	[Serializable]
	[ Guid( "7442936F-6848-4f19-B524-4A396120572E" ) ]
	public class StringDisplayAs : ManagementItem
	{
		private string	m_stringDisplayAs = null;

		public StringDisplayAs()
		{
		}

		public string DisplayAsStrings
		{
			get
			{
				// Null or empty text becomes an empty <displayAs/> element, so serialization
				// writes at least that node.
				if (m_stringDisplayAs == null || m_stringDisplayAs.Length == 0 )
				{
					m_stringDisplayAs = "<displayAs/>";
				}
				return m_stringDisplayAs;
			}
			set
			{
				m_stringDisplayAs = value;
			}
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{	
			base.OnToXml (xmlBuilder);
			// WriteRaw emits the text unescaped, so the stored value must itself be valid XML or
			// the item XML breaks.
			xmlBuilder.WriteRaw(DisplayAsStrings);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);
			// Without a displayAs child the current value stays, which defaults to the empty
			// element.
			XmlNode xn = itemNode.SelectSingleNode("displayAs");
			if(xn != null)
			{
				DisplayAsStrings = xn.OuterXml;
			}
		}

        public override void Import(System.Xml.XmlNode itemNode)
        {
	        try
	        {
				/// Retrieve the item's current state
				Guid itemGuid = new Guid(itemNode.SelectSingleNode("@guid").InnerText);
				object objState = null;
				using(DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					string sql = string.Format(@"select State from Item where Guid = '{0}'",
						itemGuid.ToString());
					using (IDbCommand cmd = dbContext.CreateCommand(sql))
					{
						objState = cmd.ExecuteScalar();
					}
				}
				// No row or a null State means no rules exist yet, so the import goes ahead.
				if (objState != null && ! Convert.IsDBNull(objState))
				{
					/// See if the state node already has settings. If it does, no changes are made at import.
					XmlDocument dBitem = new XmlDocument();
					// A null resolver stops the loaded state from resolving external entities or
					// DTDs.
					dBitem.XmlResolver = null;
					dBitem.LoadXml(Convert.ToString(objState));

					XmlNodeList dbSettings = dBitem.SelectNodes(@"item/displayAs/stringSetting");
					if (dbSettings.Count != 0)
					{
						EventLog.ReportInfo("DisplayAs Settings: Skipping import as existing settings detected in the database.");
						return;
					}
				}
			}
            catch (Exception ex)
            {
                // Failures during the check are logged, and the import still goes on to
                // base.Import.
                EventLog.ReportException("DisplayAs Settings: Encountered an exception when trying to import DisplayAs rules.", ex);
            }

            base.Import(itemNode);
        }

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return @"/Brareza/AssetContractCommon/Settings/StringDisplayAsPage.aspx";
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			return AssetContractCommonConstants.ImageURL + "cmdb_settings16.png"; 
		}
        	  			
	}
}
