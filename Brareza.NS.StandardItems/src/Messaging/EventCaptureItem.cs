/*
 * Turns incoming client event messages into data-class rows and loads them. The mapping XML lives
 * in m_EventSchemas and is round-tripped by OnFromXml and OnToXml. OnClientMessage runs the
 * license check for the sending resource, then hands the message and that mapping to
 * ProcessEventMessage. For each dataClassMapping, ProcessEventMessage resolves the data class and
 * applies the optional test pattern. It then copies column values from the message body by XPath,
 * adds an event time, loads the single row and calls an optional callback.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.ClientMessaging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Messaging
{
	[Guid("B4C183C0-3518-48d9-ADDC-9FADB4EE2D40")]
	public class EventCaptureItem : MessagingItem, ILegacyItemConversion
	{
		/// <summary>
		/// Stays null until OnFromXml runs; after that it holds a dataClassMappings element
		/// detached into its own XmlDocument.
		/// </summary>
		private XmlNode m_EventSchemas = null;

		public virtual XmlNode EventSchemas
		{
			get { return m_EventSchemas; }
		}


		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			if (EventSchemas != null)
			{
				// The stored mappings are written verbatim, so the element read by OnFromXml is
				// emitted unchanged.
				xmlBuilder.WriteRaw(EventSchemas.OuterXml);
			}
			else
			{
				// With no mappings loaded, an empty dataClassMappings element is written so the
				// saved XML still carries one.
				xmlBuilder.WriteStartElement("dataClassMappings");
				xmlBuilder.WriteEndElement();
			}
		}
		

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);

			// Loading the OuterXml into a fresh document makes the stored node independent of the
			// item XML passed in.
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			
			System.Xml.XmlNode classMappingsNode = itemNode.SelectSingleNode( "dataClassMappings" );
			
			if( classMappingsNode!=null )
				 xmlDoc.LoadXml( classMappingsNode.OuterXml );
			else xmlDoc.LoadXml( "<dataClassMappings/>" );
			
			// From here on m_EventSchemas is never null: at worst it is an empty element with no
			// mappings to process.
			m_EventSchemas = xmlDoc.SelectSingleNode( "dataClassMappings" );
		}


        protected override void OnClientMessage(ClientMessage message)
        {
            OnLicenseCheck(message.ResourceGuid);
            // The boolean result of processing is discarded here; failures reach the caller only
            // as exceptions.
            ProcessEventMessage(message, EventSchemas);
        }

		/// <summary>
		/// Public entry point without a callback, so callers outside the class hierarchy cannot
		/// observe the loaded rows.
		/// </summary>
		public static bool ProcessEventMessage(ClientMessage message, XmlNode eventMappingsNode)
		{
			return ProcessEventMessage(message, eventMappingsNode, null);
		}

        /// <summary>
        /// Called once per mapping that loaded a row, with the open loader connection, the class
        /// Guid, those rows and the escaped qualified table name.
        /// </summary>
        protected delegate void DataLoadedCallback(IDataLoaderConnection connection, Guid classGuid, DataClassRows rows, string eventTableName);

		/// <summary>
		/// Returns true on every path that completes. Any failure inside a mapping is rethrown as a
		/// BrireRenException, which also stops all later mappings.
		/// </summary>
		protected static bool ProcessEventMessage(ClientMessage message, XmlNode eventMappingsNode, DataLoadedCallback dataLoadedCallback)
		{
			// A null mapping node counts as success, with nothing loaded and no warning logged.
			if (eventMappingsNode == null)
				return true;

			// descendant:: matches mappings at any depth under the node, not only direct children.
			XmlNodeList classMappings = eventMappingsNode.SelectNodes("descendant::dataClassMapping");

			// Set once any mapping loads a row. It stays false when every mapping is skipped,
			// which triggers the warning at the end.
			bool logged = false;

			// Here the connection serves only as the callback argument; it is disposed after the
			// loop or when an exception leaves it.
			using( DataLoaderSqlClientConnection conn = new DataLoaderSqlClientConnection() )
			{
				foreach (XmlNode dataClassMapping in classMappings)
				{
					string testString = XmlUtils.GetXmlNodeText( dataClassMapping, "@testPattern" );
					string strClassGuid = XmlUtils.GetXmlNodeText( dataClassMapping, "@dataClassGuid" );
	
					Guid classGuid = Guid.Empty;
					try
					{
						// A malformed dataClassGuid makes the constructor throw; that mapping is
						// logged and skipped instead of failing the whole message.
						classGuid = new Guid( strClassGuid );
					}
					catch
					{
						EventLog.ReportWarning( "Ignored\tdata class because of invalid guid : " + strClassGuid );
						continue;
					}

					DataClass dc = null;
					try
					{
						try{
							// A not-found exception is swallowed so it reaches the null check
							// below, as does an item that is not a DataClass.
							dc = Brareza.NS.ItemManagement.Item.GetItem( classGuid ) as DataClass;
						}
                        catch (BrireRenItemNotFoundException)
                        {}

						if (dc == null)
						{
							EventLog.ReportWarning( "Cannot load\tevents for missing event class!\t" + classGuid );
							// A missing data class skips this mapping, and the remaining mappings
							// are still processed.
							continue;
						}						
						
						// The test pattern is an XPath evaluated on the message body; when it
						// matches nothing, the mapping is skipped with no warning.
						if( !String.IsNullOrEmpty( testString ) )
						{
							XmlNode conditionNode = message.Body.SelectSingleNode( testString );
							if( conditionNode == null )
							{
								continue;
							}
						}

						Guid resourceGuid = message.ResourceGuid;

						// Each mapping produces exactly one row, tied to the sending resource.
						DataClassRows rows = new DataClassRows(false);

						DataClassRow row = new DataClassRow();
						rows.Add(row);

						row.ResourceGuid = resourceGuid;

                        // Attributes are keyed by lower-cased column name, so mapping column names
                        // match case-insensitively when their SQL type is looked up.
                        Hashtable ht = new Hashtable();
                        DataClassAttributeList list = dc.Attributes;

                        foreach (DataClassAttribute attr in list)
                            ht[attr.columnName.ToLower()] = attr;
						foreach( XmlNode columnNode in dataClassMapping.SelectNodes( "column" ) )
						{
							// A column is left out of the row when its xpath or name attribute is
							// missing, or when its xpath finds nothing in the body.
							string xpath = XmlUtils.GetXmlNodeText( columnNode, "@xpath", null );
							if( xpath == null ) continue;

							string columnName = XmlUtils.GetXmlNodeText( columnNode, "@name", null );
							if( columnName == null ) continue;

							string value = XmlUtils.GetXmlNodeText( message.Body , xpath, null );
							if( value == null )	continue;

                            // Check for the empty datetime. sp_upsert_event cannot load an empty datetime.
                            bool skipAdd = false;
                            // A column with no matching class attribute is still added, with its
                            // value unconverted.
                            DataClassAttribute dca = ht[columnName.ToLower()] as DataClassAttribute;
                            if (dca != null)
                            {
                                if (String.Compare(dca.sqlType, "datetime", true) == 0)
                                {
                                    // Only the first 14 characters are used as yyyyMMddHHmmss, so
                                    // fractional seconds and offset are dropped. A shorter
                                    // non-empty value makes Substring throw, and the outer handler
                                    // rethrows that.
                                    if (value.Length != 0)
                                    {
                                        // Convert time from 20070816151743.000000-300 to 2007-08-16 15:17:43
                                        value = String.Format("{0}-{1}-{2} {3}:{4}:{5}",
                                            value.Substring(0, 4),
                                            value.Substring(4, 2),
                                            value.Substring(6, 2),
                                            value.Substring(8, 2),
                                            value.Substring(10, 2),
                                            value.Substring(12, 2));
                                    }
                                    else
                                    {
                                        // An empty datetime value leaves the column out of the row
                                        // entirely.
                                        skipAdd = true;
                                    }
                                }
                            }
                            if (!skipAdd)
							    row.AddColumn( new DataClassColumn( columnName, value ) );
						}

                        try
                        {
                            // The creation time is written in invariant format, with Millisecond
                            // appended after a dot as a plain integer. Any failure here is
                            // ignored, and the row then loads without an event time.
                            row.AddColumn(new DataClassColumn("_eventTime", string.Format("{0}.{1}", message.ActualCreatedDate.ToString("yyyy-MM-dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture), message.ActualCreatedDate.Millisecond)));
                        }
                        catch { }

						// Any exception from the load is caught below and rethrown with the
						// resource Guid and class name.
						DataClassRowCollection.LoadEvents( dc.Guid, rows );

                        if (null != dataLoadedCallback)
                        {
                            // The callback runs after the load, so it sees rows that are already
                            // written.
                            dataLoadedCallback(conn, dc.Guid, rows, dc.DataTableNameQualifiedEscaped);
                        }

						logged = true;
					}
					catch( Exception ex )
					{
						// The class name is empty when the failure came before the data class was
						// resolved.
						string cn = ( dc != null ) ? dc.InvariantName : "";
                        throw new BrireRenException(string.Format("Unable to\tprocess\tthe\tevent message from resource\t{0} to class {1}.", message.ResourceGuid.ToString("B"), cn ), ex);
					}
				}
			}
			// Reached when no mapping loaded a row, including when the mapping node has no
			// mappings; the full body is logged.
			if( ! logged )
				EventLog.ReportWarning("An empty event was captured - no data was loaded (make sure a proper event mapping is registered) : " + message.Body.OuterXml);
			return true;
		}
	}
}
