using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.Database;
using Brareza.Diagnostics.Utility;
using Brareza.GroupCommunications;
using Brareza.Interop;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.UI;
using Brareza.NS.Scheduling;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.UI;
using Brareza.NS.UI.Adapters;
using Brareza.NS.UI.ScriptVariables;
using Brareza.NS.UI.Wizards;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.Constants;
using Brareza.Resource.Model;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Handles forwarding of inventory and RMDB data to downstream servers.
	/// </summary>
	[Serializable]
	[Guid("E3877CFE-A3CB-4118-8E9E-7BA8A09356A8")]
	public class ForwardingItem : PresentationManagementItem
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ForwardingItem()
		{
			// A new item starts disabled and sends to all computers. The schedule's own enabled
			// state is kept by the base item, not by this flag.
			m_enabled = false;
			//hard code this collection to be sure that inventory data added to UpstreamLoader CT won't be filtered out using this.m_collection variable
			m_collections = new GuidCollection{GeneralConstants.AllComputersFilterGuid};

			m_classes = new GuidCollection();

			// m_oldservers keeps the server list as last loaded or saved. OnSave compares the two
			// lists to find servers whose rules must be removed.
			m_servers = new GuidCollection();
			m_oldservers = new GuidCollection();

			// These hold class and server entries stored by name rather than guid. They are
			// written back unchanged so a save does not drop them.
			m_legacyclasses = new ArrayList();
			m_legacyservers = new ArrayList();
		}

		/// <summary>
		/// Gets a value indicating whether or not ths rule is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		/// <summary>
		/// This value indicates the resources that are to be forwarded.
		/// </summary>
		public GuidCollection ResourceCollections
		{
			get
			{
				return m_collections;
			}
			set
			{
				//don't allow for an empty collection
				GuidCollection collection = value;
				// An empty set of collections is not allowed. Null or empty falls back to the
				// all-computers filter, so BuildItemQuery and the data-verification rule always
				// get at least one collection.
				if (collection == null || collection.Count == 0)
				{
					m_collections = new GuidCollection {GeneralConstants.AllComputersFilterGuid};
				}
				else
				{
					m_collections = collection;
				}
			}
		}

		/// <summary>
		/// This value indicates the inventory classes that are to be forwarded.
		/// </summary>
		public GuidCollection InventoryClasses
		{
			get
			{
				return m_classes;
			}
			set
			{
				m_classes = value;
			}
		}

		/// <summary>
		/// Indicates what percentage of resources belonging to the collection
		/// will be verified for data integrity.  If 100, all resources will be checked
		/// every xx days.  If 50, half will be checked.
		/// 
		/// Forwarding will gather the GUIDS for enumerating resources, and then will
		/// complete a check against a random sample of the resources in the collection.
		/// </summary>
		public int PercentToVerify
		{
			get
			{
				return m_percentToVerify;
			}
			set
			{
				// Only 1 to 100 is accepted. OnFromXml also goes through this setter, so a stored
				// value outside that range makes loading fail.
				if (value > 100 || value < 1)
					throw new ArgumentException("PercentToVerify must be between 1 and 100!", "value");
				m_percentToVerify = value;
			}
		}

		/// <summary>
		/// This value indicates the forwarding servers to forward data to.
		/// </summary>
		public GuidCollection Servers
		{
			get
			{
				return m_servers;
			}
			set
			{
				m_servers = value;
			}
		}

		/// <summary>
		/// Write the contents of the item to XML.
		/// </summary>
		/// <param name="xmlBuilder">XmlTextWriter to write XML to.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			try
			{
				base.OnToXml(xmlBuilder);

				xmlBuilder.WriteStartElement("forwarding");
				xmlBuilder.WriteAttributeString("enabled", Convert.ToInt32(m_enabled) == 0 ? "false" : "true");
				xmlBuilder.WriteElementString("percentToVerify", m_percentToVerify.ToString());
				// Credentials are encrypted with the "NS.ForwardingItem" key. OnFromXml must
				// decrypt with the same key name, or stored credentials cannot be read back.
				using (SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.ForwardingItem"))
				{
					if (LocalNetworkCredentials != null)
					{
						CredentialManager.NetworkCredentialToXml(xmlBuilder, key, m_localCredentialPrefix, LocalNetworkCredentials);
					}
					if (RemoteNetworkCredentials != null)
					{
						CredentialManager.NetworkCredentialToXml(xmlBuilder, key, m_remoteCredentialPrefix, RemoteNetworkCredentials);
					}
				}


				if (DataVerificationScheduleXml.Length > 0)
				{
					// The schedule is parsed before WriteRaw so malformed XML throws here.
					// Otherwise it would be copied into the item XML unchecked.
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(DataVerificationScheduleXml);

					xmlBuilder.WriteStartElement("dataVerificationSchedule");

					// The stored flag combines both settings. A disabled forwarding schedule
					// therefore reloads with data verification off as well.
					bool enabled = DataVerificationScheduleEnabled && ScheduleEnabled;
					xmlBuilder.WriteElementString("enabled", Convert.ToString(enabled).ToLower());
					xmlBuilder.WriteRaw(doc.OuterXml);

					xmlBuilder.WriteEndElement();
				}

				xmlBuilder.WriteStartElement("collections");
				if (m_collections.Count > 0)
				{
					foreach (Guid collectionGuid in m_collections)
					{
						xmlBuilder.WriteStartElement("collection");
						// The "B" format writes guids in braces; OnFromXml's Guid constructor
						// accepts it.
						xmlBuilder.WriteAttributeString("guid", collectionGuid.ToString("B"));
						xmlBuilder.WriteEndElement();
					}
				}
				xmlBuilder.WriteEndElement();

				xmlBuilder.WriteStartElement("classes");
				if (m_classes != null)
				{
					foreach (Guid inventoryClassGuid in m_classes)
					{
						xmlBuilder.WriteStartElement("class");
						xmlBuilder.WriteAttributeString("guid", inventoryClassGuid.ToString("B"));
						xmlBuilder.WriteEndElement();
					}
					// Name-only classes are written only when m_classes is not null, and they are
					// written after the guid entries.
					foreach(string inventoryClassName in m_legacyclasses)
					{
						xmlBuilder.WriteStartElement("class");
						xmlBuilder.WriteAttributeString("name", inventoryClassName);
						xmlBuilder.WriteEndElement();					
					}
				}
				xmlBuilder.WriteEndElement();

				xmlBuilder.WriteStartElement("servers");
				if (m_servers != null)
				{
					foreach (Guid serverGuid in m_servers)
					{
						xmlBuilder.WriteStartElement("server");
						xmlBuilder.WriteAttributeString("guid", serverGuid.ToString("B"));
						xmlBuilder.WriteEndElement();
					}
					foreach (string serverName in m_legacyservers)
					{
						xmlBuilder.WriteStartElement("server");
						xmlBuilder.WriteAttributeString("name", serverName);
						xmlBuilder.WriteEndElement();					
					}
				}
				xmlBuilder.WriteEndElement();

				xmlBuilder.WriteEndElement();
			}
			catch (Exception e)
			{
				string message = string.Format("Failure in forwarding item '{0}'. [{1}]", this.Guid, e.Message);
				EventLog.ReportError(message);
				throw new BrireRenException(message, e);
			}
		}

		/// <summary>
		/// Fill the object from an XML node.
		/// </summary>
		/// <param name="itemElem">Root XML item node.</param>
		protected override void OnFromXml(XmlNode itemElem)
		{
			try
			{
				base.OnFromXml(itemElem);

				// Both lists are cleared first because OnFromXml adds to them. Loading twice would
				// otherwise duplicate the entries.
				m_legacyclasses.Clear();
				m_legacyservers.Clear();

				// "//forwarding" searches the whole document, not just below itemElem. The first
				// forwarding element in the document is used.
				XmlNode forwardingNode = itemElem.SelectSingleNode("//forwarding");

				using (SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.ForwardingItem"))
				{
					LocalNetworkCredentials = CredentialManager.NetworkCredentialFromXml(forwardingNode, key, m_localCredentialPrefix);
					RemoteNetworkCredentials = CredentialManager.NetworkCredentialFromXml(forwardingNode, key, m_remoteCredentialPrefix);
				}

				string percent = XmlUtils.GetXmlNodeText(forwardingNode, "percentToVerify", null);

				// A missing or empty value means 100. A non-numeric value throws and is reported
				// as a load failure.
				PercentToVerify = !string.IsNullOrEmpty(percent) ? Convert.ToInt32(percent) : 100;

				var dataVerificationScheduleElement = itemElem.SelectSingleNode("//dataVerificationSchedule");

				if (dataVerificationScheduleElement != null)
				{
					// The "enabled" child must exist when the schedule element is present, or this
					// line throws.
					bool enabled = Convert.ToBoolean(dataVerificationScheduleElement.SelectSingleNode("enabled").InnerText) && ScheduleEnabled;

					DataVerificationScheduleEnabled = enabled;

					if (dataVerificationScheduleElement.SelectSingleNode("schedule") != null)
						DataVerificationScheduleXml = dataVerificationScheduleElement.SelectSingleNode("schedule").OuterXml;
				}

				XmlAttribute enabledAtt = forwardingNode.Attributes["enabled"];
				if (enabledAtt != null)
				{
					m_enabled = enabledAtt.Value.ToLower() == "true" ? true : false;
				}

				m_collections.Clear();
				XmlNodeList collection = forwardingNode.SelectNodes("./collections/collection");
				foreach (XmlNode collectionElem in collection)
				{
					XmlAttribute id = collectionElem.Attributes["guid"];
					if (id != null)
					{
						m_collections.Add(new Guid(id.Value));
					}
				}
				// Keeps the same non-empty rule as the ResourceCollections setter for stored XML
				// with no collections.
				if (m_collections.Count == 0)
				{
					m_collections.Add(GeneralConstants.AllComputersFilterGuid);
				}

				m_classes.Clear();
				XmlNodeList classes = forwardingNode.SelectNodes("./classes/class");
				foreach (XmlNode classElem in classes)
				{
					XmlAttribute id = classElem.Attributes["guid"];
					if (id != null)
					{
						m_classes.Add(new Guid(id.Value));
					}
					else
					{
						XmlAttribute name = classElem.Attributes["name"];
						if(name != null)
						{
							m_legacyclasses.Add(name.Value);
						}						
					}
				}

				m_servers.Clear();
				XmlNodeList servers = forwardingNode.SelectNodes("./servers/server");
				foreach (XmlNode serverElem in servers)
				{
					XmlAttribute id = serverElem.Attributes["guid"];
					if (id != null)
					{
						m_servers.Add(new Guid(id.Value));					
					}
					else
					{
						XmlAttribute name = serverElem.Attributes["name"];
						if(name != null)
						{
							m_legacyservers.Add(name.Value);
						}						
					}
				}
				// This copy is the baseline for removing rules from servers dropped before the
				// next save. It is a clone, so later edits to m_servers do not change it.
				m_oldservers = (GuidCollection) m_servers.Clone();

			}
			catch (Exception e)
			{
				string message = string.Format("Failure in forwarding item '{0}'. [{1}]", this.Guid, e.Message);
				EventLog.ReportError(message);
				throw new BrireRenException(message, e);
			}
		}

		/// <summary>
		/// Prepares the object for deletion.  Deletes any references to RMCollection items.
		/// </summary>
		protected override void OnDelete()
		{
			// The rule references are read before base.OnDelete, because the remote deletes below
			// need the rule guids.
			ItemReference replicationRuleReference = this.References.GetSingleton(REPLICATION_RULE);
			ReplicationRuleItem replicationRule = null;
			if (replicationRuleReference != null)
			{
				replicationRule = (ReplicationRuleItem)Item.GetItem(replicationRuleReference.ChildItemGuid);
			}

			replicationRuleReference = this.References.GetSingleton(DATA_REPLICATION_RULE);
			DataReplicationItem dataReplicationRule = null;
			if (replicationRuleReference != null)
			{
				dataReplicationRule = (DataReplicationItem)Item.GetItem(replicationRuleReference.ChildItemGuid);
			}

			if (replicationRule != null || dataReplicationRule != null)
			{
				ItemWebServiceProxy proxy = new ItemWebServiceProxy();
				proxy.Credentials = RemoteNetworkCredentials != null ? RemoteNetworkCredentials.ToNetworkCredential() : CredentialCache.DefaultCredentials;

				// Remote deletion is attempted once per server. A failure is only logged, so one
				// unreachable server does not stop the item from being deleted.
				foreach (Guid serverGuid in m_servers)
				{
					var forwardServer = new ForwardServer();
					forwardServer.Load(serverGuid);

					try
					{
						proxy.Url = forwardServer.WebAddress + (forwardServer.WebAddress.EndsWith("/") ? "" : "/") + ITEM_WEB_SERVICE_URL;

						if (replicationRule != null)
						{
							proxy.DeleteItem(replicationRule.Guid);
						}
						if (dataReplicationRule != null)
						{
							proxy.DeleteItem(dataReplicationRule.Guid);
						}
					}
					catch (Exception ex)
					{
						//don't throw if we can't remove, but log or message
						EventLog.ReportWarning(string.Format("Failed to remove replication rule from destination. Destination may continue to replicate items until the schedule is deleted manually. Rule Guid: {0}, server name {1}. Exception {2}", replicationRule.Guid, forwardServer.Name, ex));
					}
				}
			}

			// The local rules are deleted only after this item, so they are removed even when some
			// remote deletes failed.
			base.OnDelete();

			if (replicationRule != null)
			{
				replicationRule.Delete();
			}
			if (dataReplicationRule != null)
			{
				dataReplicationRule.Delete();
			}
		}

		private static string SetScheduleStartEndDateToUtc(string scheduleXml)
		{
			// Null or empty input is returned as it is.
			if (string.IsNullOrEmpty(scheduleXml))
				return scheduleXml;

			try
			{
				var doc = XmlHelper.LoadXml(scheduleXml, true);

				var scheduleNode = doc != null && doc.DocumentElement != null ? doc.SelectSingleNode("schedule") : null;

				// Input without a top-level schedule element is returned unchanged.
				if (scheduleNode == null)
					return scheduleXml;

				XmlHelper.SetAttr(scheduleNode, "tz", "UTC");

				ChangeToUtc(scheduleNode, "start");
				ChangeToUtc(scheduleNode, "end");

				return doc.OuterXml;
			}
			catch (Exception ex)
			{
				// On any failure the original local-time schedule is kept, so the save still goes
				// on.
				EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to convert forwading data replication/data verfication schedule times to UTC,  using local time instead:\n" + scheduleXml, ex);
			}

			return scheduleXml;
		}

		private static void ChangeToUtc(XmlNode scheduleNode, string attrName)
		{
			string attrValue = XmlHelper.GetAttr(scheduleNode, attrName, null);

			if (string.IsNullOrEmpty(attrValue))
				return;

			DateTime value;

			if (!ScheduleManager.TryParseAnyFormat(attrValue, out value))
				return;

			// An unparsable value is left unchanged. When the parsed value is local time,
			// "2003-01-01 23:00:00" on a UTC+2 server becomes "2003-01-01 21:00:00 Z". Together
			// with tz="UTC", this gives downstream servers in other time zones the same moment.
			attrValue = value.ToUniversalTime().ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss K", CultureInfo.InvariantCulture);

			XmlHelper.SetAttr(scheduleNode, attrName, attrValue);
		}

		/// <summary>
		/// Finish saving the object.
		/// </summary>
		/// <param name="bExistingItem">True if saving a item that already exists in the database; False if adding a new item.</param>
		protected override void OnSave(bool bExistingItem)
		{
			// Collection references are rebuilt from scratch, so collections removed from
			// m_collections lose their reference.
			this.References.ClearReferences(RELATED_COLLECTION);
			if (m_collections != null)
			{
				foreach (Guid collectionGuid in m_collections)
				{
					this.References.Add(collectionGuid, RELATED_COLLECTION, ItemReferenceType.RelatedChild);
				}
			}

			ReplicationRuleItem replicationRule = null;
			DataReplicationItem dataReplicationRule = null;
			ItemReference replicatinRuleRef = this.References.GetSingleton(REPLICATION_RULE);
			ItemReference dataReplicationRuleRef = this.References.GetSingleton(DATA_REPLICATION_RULE);
			// An existing rule is loaded writeable and reused. Its guid then stays the same, and
			// downstream servers import over their copy instead of getting a second rule.
			if (replicatinRuleRef != null && replicatinRuleRef.ChildItemGuid != Guid.Empty)
			{
				replicationRule = Item.GetItem<ReplicationRuleItem>(replicatinRuleRef.ChildItemGuid, ItemLoadFlags.Writeable);
			}
			if (dataReplicationRuleRef != null && dataReplicationRuleRef.ChildItemGuid != Guid.Empty)
			{
				dataReplicationRule = Item.GetItem<DataReplicationItem>(dataReplicationRuleRef.ChildItemGuid, ItemLoadFlags.Writeable);
			}

			if (replicationRule == null)
			{
				//create a replication rule for this server
				//otherwise don't touch it since we don't want it to overwrite local settings

				string name = Server.HostName;
				// Names are cut to the first 64 characters, so a 70-character host name keeps only
				// 64.
				if (name.Length > 64)
				{
					name = name.Substring(0, 64);
				}
				replicationRule = Item.CreateItem<ReplicationRuleItem>(Configuration.Core.ProductGuid);
				replicationRule.Name = "Replication.Resources " + name;

				this.References.Add(replicationRule.Guid, REPLICATION_RULE, ItemReferenceType.SingletonChild);
			}
			if (dataReplicationRule == null)
			{
				string name = Server.HostName;
				if (name.Length > 64)
				{
					name = name.Substring(0, 64);
				}

				dataReplicationRule = Item.CreateItem<DataReplicationItem>(Configuration.Core.ProductGuid);
				dataReplicationRule.Name = "Replication.Data.Verification " + name;

				this.References.Add(dataReplicationRule.Guid, DATA_REPLICATION_RULE, ItemReferenceType.SingletonChild);
			}

			// The query, URL and schedule are set again on every save, even for existing rules.
			// Only creation and naming happen once.
			replicationRule.ItemQuery = BuildItemQuery(m_collections);
			replicationRule.ItemWebServiceUrl = Server.BaseUrl + ITEM_WEB_SERVICE_URL;
			replicationRule.ScheduleXml = SetScheduleStartEndDateToUtc(ScheduleXml);

			// don't set the secitems item until we've run once on each retry forwarded downstream server.
			replicationRule.ScheduleEnabled = false;

			dataReplicationRule.Collections = m_collections.ToArray();
			dataReplicationRule.DataClasses = m_classes.ToArray();

			dataReplicationRule.ItemWebServiceUrl = Server.BaseUrl + ITEM_WEB_SERVICE_URL;
			dataReplicationRule.ScheduleXml = SetScheduleStartEndDateToUtc(DataVerificationScheduleXml);
			dataReplicationRule.PercentToVerify = PercentToVerify;

			// Both rules are saved locally with their schedules off. The enabled state set after
			// Save lives only in memory, so it reaches downstream servers through Export while the
			// local copies stay disabled.
			dataReplicationRule.ScheduleEnabled = false; // *ALWAYS* force disable schedule first *UNTIL* forwarding task has run

			// Hidden keeps these generated rules out of normal item lists.
			dataReplicationRule.ItemAttributes |= ItemAttributes.Hidden;
			replicationRule.ItemAttributes |= ItemAttributes.Hidden;

			dataReplicationRule.Save();
			replicationRule.Save();

			//turn schedule back on so Forwarding class can run now.
			replicationRule.ScheduleEnabled = ScheduleEnabled;
			dataReplicationRule.ScheduleEnabled = DataVerificationScheduleEnabled && ScheduleEnabled;

			ItemWebServiceProxy proxy = new ItemWebServiceProxy();
			proxy.Credentials = RemoteNetworkCredentials != null ? RemoteNetworkCredentials.ToNetworkCredential() : CredentialCache.DefaultCredentials;

			// I've added this property on both ReplicationRule and DataReplication in case the
			// ImportItem webservice needs this server's username/password to call ItemLoadFlags.IgnoreSecurity to
			// write these items to the database.
			replicationRule.WebServiceCredentials = LocalNetworkCredentials;

			// The replication rule is exported once and is the same for every server. The
			// data-verification rule is exported inside the loop because ForwardServerGuid changes
			// for each server.
			string serializedReplicationRule = replicationRule.Export();
			string serializedDataReplicationRule = null;

			foreach (Guid serverGuid in m_servers)
			{
				var forwardServer = new ForwardServer();
				forwardServer.Load(serverGuid);
				// The URL gets exactly one "/" between the server address and the service path,
				// whether or not the stored address ends with a slash.
				if (forwardServer.WebAddress.EndsWith("/"))
				{
					proxy.Url = forwardServer.WebAddress + ITEM_WEB_SERVICE_URL;
				}
				else
				{
					proxy.Url = forwardServer.WebAddress + "/" + ITEM_WEB_SERVICE_URL;
				}

				//make sure credentials work before we send rule
				if (LocalNetworkCredentials != null)
				{
					// A failed ping throws, which stops the loop. Servers after it get no rules,
					// the old-server cleanup is skipped, and base.OnSave and the baseline update
					// do not run.
					proxy.PingWithCred(proxy.Url, LocalNetworkCredentials);
				}
				else
				{
					proxy.Ping(proxy.Url);
				}

				proxy.ImportItem(serializedReplicationRule);

				dataReplicationRule.ForwardServerGuid = forwardServer.Guid;
				// I'm hacking WebServiceCredentials here since I really don't want to write back to the database with the correct ForwardServerGuid
				//	just so it will be deserialized back correctly to be serialized again here.
				dataReplicationRule.WebServiceCredentials = LocalNetworkCredentials;
				serializedDataReplicationRule = dataReplicationRule.Export();
				proxy.ImportItem(serializedDataReplicationRule);
			}

			//get rid of any that need to be removed
			foreach (Guid serverGuid in m_oldservers)
			{
				bool stillexist = false;
				foreach (Guid server2Guid in m_servers)
				{
					if (server2Guid == serverGuid)
					{
						stillexist = true;
						break;
					}
				}

				if (!stillexist)
				{
					var forwardServer = new ForwardServer();
					// A server that can no longer be loaded is skipped, so its remote rules are
					// left in place.
					if (forwardServer.Load(serverGuid, true))
					{
						//don't throw if we can't remove, but log or message
						try
						{
							proxy.Url = forwardServer.WebAddress + (forwardServer.WebAddress.EndsWith("/") ? "" : "/") + ITEM_WEB_SERVICE_URL;
							proxy.DeleteItem(replicationRule.Guid);
							proxy.DeleteItem(dataReplicationRule.Guid);
						}
						catch (Exception ex)
						{
							//don't throw if we can't remove, but log or message
							EventLog.ReportWarning(string.Format("Failed to remove replication rule from destination. Destination may continue to replicate items until the schedule is deleted manually. Rule Guid: {0}, server name {1}. Exception {2}", replicationRule.Guid, forwardServer.Name, ex));
						}
					}
				}
			}

			// The baseline is updated only after the base save. If anything above throws, the old
			// list stays, and the next save tries the removals again.
			base.OnSave(bExistingItem);

			m_oldservers = (GuidCollection) m_servers.Clone();
		}

		private static string BuildItemQuery(ICollection<Guid> col)
		{
			// With no collections the query falls back to all computer resources.
			if (col == null || col.Count <= 0)
			{
				return "select Guid from vComputerResource";
			}

			var query = new StringBuilder("select vi.Guid as [Guid] from Item vi");

			query.AppendLine(" join ItemClass ic on ic.Guid = vi.Guid");
			// The first part always adds items of the notification-server source class, and items
			// of the two association classes whose attribute bit 256 is clear. The collection
			// members are joined to these by the union.
			query.AppendFormat("where vi.ProductUninstalled = 0 and (ic.ClassGuid = '{0}' or (ic.ClassGuid = '{1}' and (vi.Attributes & 256 = 0)) or (ic.ClassGuid = '{2}' and (vi.Attributes & 256 = 0)))", typeof (NotificationServerSource).GUID, Configuration.Core.ResourceTypeItemClassGuid, Configuration.Core.EditableResourceAssociationTypeGuid).AppendLine();
			query.AppendLine("union").Append("select ResourceGuid as [Guid] from CollectionMembership where CollectionGuid ");

			// One collection uses "=" and several use "IN". Every value is a Guid, so only guid
			// text is added to the SQL.
			if (col.Count > 1)
			{
				query.Append("in (");
				query.Append(GuidOps.GlueSingleQuoted(col, ','));
				query.Append(')');
			}
			else
			{
				query.Append("='").Append(col.First()).Append('\'');
			}

			return query.ToString();
		}

		/// <summary>
		/// Executes the forwarding rule.  This method is called by the scheduling manager.
		/// This method calls Forwarding.AsyncForward to start forwarding data to the child
		/// NS servers.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			// Forwarding runs asynchronously. Errors from starting it are logged and not rethrown,
			// so the scheduler sees no failure.
			try
			{
				EventLog.ReportInfo(string.Format("Beginning scheduled forwarding task '{0}' asynchronously. Identifier='{1}'.", this.Guid, identifier));
				base.OnSchedule(identifier);
				var forward = new Forwarding();
				forward.AsyncForwardInventory(Guid.ToString("B"), Guid);
			}
			catch (Exception ex)
			{
				EventLog.ReportError(string.Format("Failed to run scheduled forwarding task. Err='{0}'.", ex.Message));
			}
		}

		/// <summary>
		/// Called to retrieve the URL to the management web page for this item
		/// </summary>
		/// <returns>Url</returns>
		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/NS/DeprecatedItem.aspx?Reason=InventoryForwarding";
		}

		/// <summary>
		/// Gets a URL to an image representing this object in the tree view.
		/// </summary>
		/// <returns>URL</returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			try
			{
				if (ScheduleEnabled)
				{
					return "/Brareza/images/icn20Tasks.gif";
				}
				else
				{
					return "/Brareza/images/icn20Tasks-disabled.gif";
				}
			}
			catch
			{
				// Item might be deleted already.
			}

			return "/Brareza/images/icn20Tasks.gif";
		}

		/// <summary>
		/// Gets a URL to an image representing this object.
		/// </summary>
		/// <param name="treeNodeImage">Gets the URL for the tree node image; False to get the URL for the toolbar image.</param>
		/// <returns>URL</returns>
		public override string GetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			if (ScheduleEnabled == false)
			{
				return "/Brareza/images/icn20Tasks-disabled.gif";
			}

			return "/Brareza/images/icn20Tasks.gif";
		}

		/// <summary>
		/// Do anything to the object we need to reset once cloning has been completed.
		/// </summary>
		protected override void OnClone()
		{
			// A clone starts disabled and without rule references, so its first OnSave creates its
			// own hidden rules instead of sharing the source's. The references are cleared again
			// after base.OnClone in case it copies them back.
			ScheduleEnabled = false;
			this.References.ClearReferences(REPLICATION_RULE);
			this.References.ClearReferences(DATA_REPLICATION_RULE);

			base.OnClone();

			this.References.ClearReferences(REPLICATION_RULE);
			this.References.ClearReferences(DATA_REPLICATION_RULE);
		}

		/// <summary>
		/// Saves the item using the base item save only.
		/// </summary>
		public void UpgradeForwardingItem()
		{
			// This saves only the base item. It does not create, update or push the replication
			// rules that OnSave handles.
			base.OnSave(true);
		}

		private static readonly string RELATED_COLLECTION = "relatedcollection";
		private static readonly string REPLICATION_RULE = "replicationrule";
		private static readonly string DATA_REPLICATION_RULE = "datareplicationrule";
		private static readonly string m_remoteCredentialPrefix = "remoteWebService";
		private static readonly string m_localCredentialPrefix = "localWebService";
		private static readonly string ITEM_WEB_SERVICE_URL = "Services/ItemWebService.asmx";

		private bool m_enabled;
		private GuidCollection m_collections;
		private GuidCollection m_classes;
		private GuidCollection m_servers;
		private GuidCollection m_oldservers;
		//legacy types
		private ArrayList m_legacyclasses;
		private ArrayList m_legacyservers;
		private int m_percentToVerify = 100;

		public bool DataVerificationScheduleEnabled;

		/// <summary>
		/// Default data-verification schedule: daily at 23:00 local time. OnSave converts it to UTC
		/// before sending it downstream.
		/// </summary>
		public string DataVerificationScheduleXml = "<schedule tz=\"Local\" start=\"2003-01-01 23:00:00\">\r\n  <trigger type=\"Daily\" exact=\"True\" at=\"23:00:00\" frequency=\"1\" />\r\n</schedule>";
		public WebServiceNetworkCredential LocalNetworkCredentials;
		public WebServiceNetworkCredential RemoteNetworkCredentials;
	}
}
