/*
 * Keeps the list of computers chosen for agent push in step with the AgentPushData table, and on
 * each scheduled run pushes the agent to the computers its scope resolves to. The in-memory
 * machine list is loaded from the database when it is first used or when the item is read from
 * XML. Writing the item back to XML rewrites the table from that list. Resource targets are
 * loaded, saved, imported and exported through the ManagementItem hooks, and OnSchedule builds
 * install parameters from a DomainDiscoveryItem before handing the targets to ClientPushMgr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;


using Brareza.NS.Security.Cryptography;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.Resource.StandardResources;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Scoping;
using Brareza.NS.Targeting;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.AgentManagement;
using Brareza.NS.StandardItems.AgentSettings;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Discovery
{
	/// <summary>
	/// Management item that owns the agent-push machine list and the pushed-machine record, and
	/// acts as its own scope consumer so scheduling can resolve the target computers.
	/// </summary>
	[Serializable]
	[Guid("F964DC24-8969-452d-A2CA-A9F69BBDD6BE")]
	public class DiscoveredMachinePushItem : ManagementItem, IItemScheduling, IScopeConsumer
	{
		/// <summary>
		/// Maps a key to EnteredMachineData. The key is the upper-case braced guid when the row has
		/// a non-empty guid, and the upper-cased input name otherwise. It stays null until
		/// SyncPushDataWithDB(false) fills it.
		/// </summary>
		private Hashtable                        m_BrarezaAgentMachineList = null;
		/// <summary>
		/// Maps a machine guid string to a string value. OnRestoreState stores that value as
		/// "inputName;name;domain", while OnFromXml stores the bare inputName attribute.
		/// </summary>
		protected Hashtable                        m_PushedMachines          = new Hashtable();
		private IResourceTargetList              m_targets                 = null;
		private GuidCollection                   m_filterGuids             = null;

		#region Constructors
		public DiscoveredMachinePushItem()
		{
		}
		#endregion

		#region ManagementItem Overrides
		/// <summary>
		/// The base item is read first. The machine list is then reloaded from the database, and
		/// only after that are the pushedMachines nodes merged in.
		/// </summary>
		protected override void OnFromXml(XmlNode itemElem)
		{
			try
			{				
				base.OnFromXml( itemElem );
				// Adding this line of code for to support backwards compatibility 
				SyncPushDataWithDB(false);

				// The leading // makes the search start at the document root, so machine nodes
				// anywhere in the owning document are read, not only those under itemElem.
				XmlNodeList pushedMachines = itemElem.SelectNodes("//pushedMachines/machine");
				string machineGuid;
				string inputName;

				foreach(XmlNode node in pushedMachines)
				{
					// If the guid or inputName attribute is missing, GetNamedItem returns null and
					// the access throws. The catch below logs that and wraps it.
					machineGuid = node.Attributes.GetNamedItem("guid").Value;
					inputName   = node.Attributes.GetNamedItem("inputName").Value;
					
					// When a guid repeats, the first entry is kept and later ones are skipped.
					if (!m_PushedMachines.ContainsKey(machineGuid))
						m_PushedMachines.Add(machineGuid, inputName);
				}
			}
			catch (Exception ex)
			{
				Brareza.NS.Logging.EventLog.ReportError("DiscoveredMachinePushItem - failed in 'OnFromXml', error-"+ex.ToString(),"DiscoveredMachinePushItem:OnFromXml");
				throw new BrireRenException("DiscoveredMachinePushItem - failed in 'DiscoveredMachinePushItem'", ex);
			}
		}

		/// <summary>
		/// The database table is rewritten from the in-memory list before the pushed-machine XML is
		/// written. A failure is wrapped but not logged here.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			try
			{
				base.OnToXml(xmlBuilder);
				// Adding this line of code for to support backwards compatibility 
				SyncPushDataWithDB(true);

				XmlTextWriter writer = xmlBuilder;
				writer.WriteStartElement("pushedMachines");
				foreach (string machineGuid in PushedMachines.Keys)
				{
					writer.WriteStartElement("machine");
					writer.WriteAttributeString("guid", machineGuid);
					writer.WriteAttributeString("inputName", PushedMachines[machineGuid].ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Failed in ToXml in DiscoveredMachinePushItem Item", ex);
			}
		}

		#endregion
		/// <summary>
		/// Machines without a guid stay in the list but are hidden from the push grid, and machines
		/// with a guid are removed. Nothing is saved here, so the caller must save for the change
		/// to last.
		/// </summary>
		public void HideAllFromGrid()
		{
			// The keys are copied out first because removing entries from a Hashtable while
			// enumerating it throws.
			ArrayList keyArray = new ArrayList();
			foreach(object key in this.BrarezaAgentMachineList.Keys)
				keyArray.Add(key);

			foreach(object key in keyArray)
			{
				EnteredMachineData machData = (EnteredMachineData)BrarezaAgentMachineList[key];
				if(machData.MachineGuid == Guid.Empty)
				{
					machData.ShowInPushGrid = false;
				}
				else
					BrarezaAgentMachineList.Remove(key);
			}
		}

		/// <summary>
		/// Removes every list entry whose reported OS major version is below
		/// ClientPushMgr.MinimumOS, saves the item if anything was removed, and returns how many
		/// entries were removed.
		/// </summary>
		public int CullBrarezaAgentMachineList()
		{
			int culledCount = 0;
			DataTable machines = EnteredMachineData.GetMachineData( BrarezaAgentMachineList) ;
			foreach( DataRow row in machines.Rows) 
			{	
				string osVersion = row["OS Version"] as string;
				// Rows with no OS version are kept. A first part that does not parse leaves
				// osValue at 0, which also keeps the row.
				if( !string.IsNullOrEmpty( osVersion))
				{
					// For example, "5.1.2600" splits into "5", "1" and "2600", and only the 5 is
					// compared with the minimum.
					string[] chunks = osVersion.Split('.');
					int osValue = 0;
					int.TryParse( chunks[0], out osValue);
				
					if( osValue != 0 && osValue < ClientPushMgr.MinimumOS) 
					{
						string oneKey = null;
						string upperKey = null;
						string lowerKey = null;
						// The candidate keys are the upper-case braced guid, then the same guid in
						// lower case, then the Name column. A missing or empty guid leaves the
						// first two null, and they are skipped.
						if (row["Guid"] != DBNull.Value && (Guid)row["Guid"] != Guid.Empty)
						{
						 	oneKey = ((Guid)row["Guid"]).ToString("B").ToUpper();
							upperKey = oneKey.ToLower();
						}

						//try using the Agent's name, which is what's keyed if no guid
						lowerKey = row["Name"] as string;
						// Only the first key found is removed, so each row is counted at most
						// once.
						foreach( string key in new string[]{oneKey, upperKey, lowerKey} ) 
						{
							if( !string.IsNullOrEmpty( key) && BrarezaAgentMachineList[key] != null) 
							{
								BrarezaAgentMachineList.Remove( key);
								++culledCount;
								break;
							}
						}
					} //if OS version is unacceptable
				} // if OS version given
			} //foreach row in data

			// Saving is needed because the removals change the list that OnToXml writes to the
			// database.
			if( culledCount > 0) 
				this.Save();

			return culledCount;
		}



		/// <summary>
		/// Same culling as CullBrarezaAgentMachineList, but it works on AgentEntity data. Culled
		/// entities are also taken out of agentDataList, so the caller gets only the computers that
		/// remain.
		/// </summary>
		public int CullBrarezaAgentMachinePushDataList(out List<AgentEntity> agentDataList)
		{
			int culledCount = 0;
			// The entities are produced from the current machine list. Because the list is read
			// through the property, it is loaded from the database first if needed.
			agentDataList = EnteredMachineData.GetMachineAgentPushDataByDal(BrarezaAgentMachineList);

			List<AgentEntity> culledAgentEntityList = new List<AgentEntity>();
			
			foreach (AgentEntity agentData in agentDataList)
			{
				string osVersion = agentData.OSVersion;
				if (!string.IsNullOrEmpty(osVersion))
				{
					string[] chunks = osVersion.Split('.');
					int osValue = 0;
					int.TryParse( chunks[0], out osValue);
				
					if( osValue != 0 && osValue < ClientPushMgr.MinimumOS) 
					{
						string oneKey = null;
						string upperKey = null;
						string lowerKey = null;
						if (agentData.Guid != Guid.Empty)
						{
							oneKey = agentData.Guid.ToString("B").ToUpper();
							upperKey = oneKey.ToLower();
						}

						//try using the Agent's name, which is what's keyed if no guid
						lowerKey = agentData.Name;
						// The same key order as in CullBrarezaAgentMachineList applies: upper-case
						// braced guid, lower-case braced guid, then the agent name.
						foreach( string key in new string[]{oneKey, upperKey, lowerKey} ) 
						{
							if( !string.IsNullOrEmpty( key) && BrarezaAgentMachineList[key] != null) 
							{
								BrarezaAgentMachineList.Remove( key);
								// Culled entities are collected here and removed from
								// agentDataList after the loop, because removing them from a List
								// while enumerating it would throw.
								culledAgentEntityList.Add(agentData);
								++culledCount;
								break;
							}
						}
					} //if OS version is unacceptable
				}
			}

			if( culledCount > 0) 
			{
				// we need to call save to save the culled Settings
				this.Save();
				// Remove all the culled AgentData
				foreach (AgentEntity culledAgent in culledAgentEntityList)
					agentDataList.Remove(culledAgent);
			}

			return culledCount;
		}

		#region public Properties
		public Hashtable PushedMachines
		{get{return m_PushedMachines;} set{m_PushedMachines = value;}}

		public Hashtable BrarezaAgentMachineList
		{
			get
			{
				// On first access the list is loaded from spAgentPushDataGet, which can open a
				// database connection.
				if (m_BrarezaAgentMachineList == null)
					SyncPushDataWithDB(false);
				return m_BrarezaAgentMachineList;
			}
			set
			{
				m_BrarezaAgentMachineList = value;
			}
		}
		#endregion

		/// <summary>
		/// With false, this clears or creates the machine list and refills it from
		/// spAgentPushDataGet. With true, it replaces the table's Windows and untyped rows with the
		/// current list inside one transaction.
		/// </summary>
		private void SyncPushDataWithDB( bool bBackupData )
		{
			using (CodeProfiler.StartProfiling( "DiscoveredMachinePushItem", "SyncPushDataWithDB" ))
			{
				CodeProfiler.AttachFunctionParameter( "bBackupData", bBackupData );

				if (!bBackupData)
				{
					if (m_BrarezaAgentMachineList == null)
						m_BrarezaAgentMachineList = new Hashtable();
					else
						m_BrarezaAgentMachineList.Clear();
	
					using( DatabaseContext dbContext = DatabaseContext.GetContext() )
					{
						IDbCommand dbCommand = dbContext.CreateCommand();
						dbCommand.CommandText = "spAgentPushDataGet";
						dbCommand.CommandType = CommandType.StoredProcedure;

						IDataReader dataReader = dbCommand.ExecuteReader();
						try
						{
							while (dataReader.Read())
							{
								object guid = dataReader.GetValue(dataReader.GetOrdinal("Guid"));
								object inputName = dataReader.GetValue(dataReader.GetOrdinal("InputName"));
								object name = dataReader.GetValue(dataReader.GetOrdinal("Name"));
								object domain = dataReader.GetValue(dataReader.GetOrdinal("Domain"));
								object ipAddress = dataReader.GetValue(dataReader.GetOrdinal("IP Address"));
								object enteredDomainName = dataReader.GetValue(dataReader.GetOrdinal("EnteredDomainName"));
								object discoveryError = dataReader.GetValue(dataReader.GetOrdinal("DiscoveryError"));		
								object showInPushGrid = dataReader.GetValue(dataReader.GetOrdinal("ShowInPushGrid"));		
								object createdDate = dataReader.GetValue(dataReader.GetOrdinal("CreatedDate"));		
								object modifiedDate = dataReader.GetValue(dataReader.GetOrdinal("ModifiedDate"));

								// The key defaults to the upper-cased input name and is replaced
								// by the upper-case braced guid when a non-empty guid is present.
								string ki = inputName.ToString().ToUpper();
								if (!(guid is DBNull))
								{
									try
									{
										if( (Guid)guid != Guid.Empty)
											ki = ((Guid)guid).ToString("B").ToUpper();
									}
									catch (FormatException)
									{
									}
								}

								//Had to add CreatedDate, ModifiedDate here for backward compaibility
								if (!m_BrarezaAgentMachineList.Contains( ki) )
									m_BrarezaAgentMachineList.Add( ki, 
										new EnteredMachineData(guid is DBNull? Guid.Empty:(Guid)guid, 
										inputName.ToString(),
										(name is DBNull)?string.Empty:name.ToString(),
										(enteredDomainName is DBNull)? string.Empty: enteredDomainName.ToString(),
										(domain is DBNull)? string.Empty:domain.ToString(),
										(ipAddress is DBNull)?string.Empty:ipAddress.ToString(),
										(discoveryError is DBNull)?string.Empty:discoveryError.ToString(),
										(showInPushGrid is DBNull) || Convert.ToBoolean(showInPushGrid), 
										(createdDate is DBNull)? DateTime.Now: Convert.ToDateTime(createdDate), 
										(modifiedDate is DBNull)? DateTime.Now: Convert.ToDateTime(modifiedDate)) );
							}
						}
						finally
						{
							dataReader.Dispose();
						}
					}
				}
				else
				{
					using (DatabaseContext dbContext = DatabaseContext.GetContext())
					{
						// The delete and the bulk insert share this transaction, so the old rows
						// come back if the insert fails.
						SqlTransaction tran = (SqlTransaction)dbContext.Connection.BeginTransaction();
						try
						{
							//Delete all old records from AgentPushData
							IDbCommand dbcommand = dbContext.CreateCommand();
							dbcommand.CommandType = CommandType.Text;
							// Only rows whose System Type is null or starts with "Win" are
							// deleted. Rows of other system types stay in the table and are not in
							// the rewritten set.
							dbcommand.CommandText = "DELETE FROM AgentPushData WHERE [System Type] " +
								"IS NULL OR [System Type] LIKE 'Win%'";
							dbcommand.Transaction = tran;
							dbcommand.ExecuteNonQuery();

							// The column order must match the indexed assignments below, and the
							// table name is used as the bulk copy destination.
							DataTable machines = new DataTable("dbo.AgentPushData");
							machines.Columns.Add("Guid", typeof(Guid));
							machines.Columns.Add("InputName", typeof(string));
							machines.Columns.Add("Name", typeof(string));
							machines.Columns.Add("Domain", typeof(string));
							machines.Columns.Add("IP Address", typeof(string));
							machines.Columns.Add("EnteredDomainName", typeof(string));
							machines.Columns.Add("DiscoveryError", typeof(string));
							machines.Columns.Add("ShowInPushGrid", typeof(bool));
							machines.Columns.Add("CreatedDate", typeof(DateTime));
							machines.Columns.Add("ModifiedDate", typeof(DateTime));
							machines.Columns.Add("System Type", typeof(string));

							Dictionary<string, EnteredMachineData> uniqueMachines = new Dictionary<string, EnteredMachineData>();
							foreach (EnteredMachineData data in m_BrarezaAgentMachineList.Values)
							{
								EnteredMachineData existingData = null;
								// Entries are deduplicated by entered name when there is no guid,
								// and by the lower-case braced guid string otherwise.
								string key = (data.MachineGuid == Guid.Empty) ? data.EnteredName : data.MachineGuid.ToString("B");
								if( !uniqueMachines.TryGetValue( key, out existingData)) 
								{
									uniqueMachines[key] = data;
								}
								else 
								{
									// On a key clash, an entry that has a guid replaces one
									// without a guid. In every other case the entry already stored
									// is kept and the new one is only logged.
									if( existingData.MachineGuid == Guid.Empty && data.MachineGuid != Guid.Empty) 
									{
										uniqueMachines[key] = data;
										EventLog.ReportVerbose( string.Format("Replacing computer with name:{0}. A computer with that name already exists but has no guid. Replacing it with entry with guid:{1}", key, data.MachineGuid.ToString()));
									}
									else 
									{
										EventLog.ReportVerbose( string.Format("Skipping computer with name:{0}. A computer with that name has already been processed and will already be saved to the database.", key));
									}
								}

							}

							foreach( KeyValuePair<string, EnteredMachineData> item in uniqueMachines) 
							{
								string key = item.Key;
								EnteredMachineData data = item.Value;
								DataRow newRow = machines.NewRow();

								newRow[0] = data.MachineGuid.ToString();
								// The InputName column receives the deduplication key, so machines
								// with a guid are stored with their braced guid as the input name.
								newRow[1] = key;
								newRow[2] = data.MachineName;
								newRow[3] = data.DomainName;
								newRow[4] = data.IPAddress;
								newRow[5] = data.EnteredDomainName;
								newRow[6] = data.DiscoveryError;
								newRow[7] = data.ShowInPushGrid;
								newRow[8] = data.CreatedDate;
								newRow[9] = data.ModifiedDate;
								newRow[10] = data.SystemType;
								machines.Rows.Add(newRow);
							}

							// The table lock and the shared transaction make the insert part of
							// the same unit as the delete above.
							SqlBulkCopy bc = new SqlBulkCopy((SqlConnection)dbContext.Connection, SqlBulkCopyOptions.TableLock, tran );
							bc.DestinationTableName = machines.TableName;
							bc.WriteToServer( machines);

							tran.Commit();
						}
						catch (Exception ex)
						{
							// The error is logged and rolled back but not rethrown, so callers
							// such as OnToXml carry on as if the save had worked.
							EventLog.ReportException("Failed to load data!", ex);
							tran.Rollback();
						}
						finally
						{
							tran.Dispose();
						}
					}
				}
			}
		}
		#region public Properties
		/// <summary>
		/// Reads and replaces this item's "PolicyAppliesToCollection" references. The setter clears
		/// every existing reference of that type before adding the new guids.
		/// </summary>
		[Obsolete("Use the 'ResourceTargets' property on the IScopeConsumer interface", false)]
		public GuidCollection ItemCollections
		{
			get
			{
				GuidCollection ItemColections = new GuidCollection();
				foreach (ItemReference itemReference in this.References["PolicyAppliesToCollection"]) 
				{
					ItemColections.Add( itemReference.ChildItemGuid);
				}
				return ItemColections;
			}
			set
			{
				References.ClearReferences("PolicyAppliesToCollection");
				foreach (Guid p in value) 
				{
					 References.Add( p, "PolicyAppliesToCollection");
				}
			}
		}
		#endregion

		#region IItemScheduling Members

		/// <summary>
		/// Any failure, including the validation exceptions thrown below, is caught at the end and
		/// only logged, so the scheduler never sees an exception from this method.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			try
			{
				string serverUrl = string.Empty;
				string serverName = string.Empty;
			
				Hashtable targets = new Hashtable();
				Guid domainDiscGuid = new Guid("{F1A08C61-4F14-4c0f-9E57-EB79D43F1334}");	
				// The push settings come from one DomainDiscoveryItem looked up by a fixed guid.
				DomainDiscoveryItem item = (DomainDiscoveryItem)DomainDiscoveryItem.GetItem(domainDiscGuid);

				if( item.UseAdminAccount) 
				{
					// An admin account name without a backslash is rejected before any targets are
					// resolved.
					if( item.AdminAccountUserName.IndexOf("\\") < 0) 
					{
						string text = "Invalid Admin Account Username (Domain\\Username)";
						throw new Exception(text);
					}
				}

				// Build up a list of items we want to push the agent to from the targets
				IResourceList<ComputerResource> resources = TargetHelper.EvaluateScopeConsumer<ComputerResource>(this);
				// The computers resolved from this item's scope are loaded as delay-load items so
				// that their names are available. The targets table maps each guid string to that
				// name.
				IList<DelayLoadIItem<IItem>> delayLoadItems = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IItem>( (IEnumerable<Guid>)resources.Keys, true);
				foreach( DelayLoadIItem<IItem> itemReference in delayLoadItems)
				{
					if (!targets.ContainsKey(itemReference.Guid)) 
						targets.Add(itemReference.Guid.ToString(), itemReference.Name);
				}

				// Check if User wants to specify Alternate Server
				if(item.UseAltrnativeServer)
				{
					if(item.AltrnativeServer.IndexOf("://") < 0)
					{
						string text = string.Format("Invalid Notification Server name '{0}' (http://servername)",item.AltrnativeServer);
						throw new Exception(text);
					}
					serverUrl = item.AltrnativeServer + "/Brareza/";
					serverName = item.AltrnativeServer.Substring(item.AltrnativeServer.IndexOf("://") + 3); 
					if(serverName.IndexOf(":") > 0)
					{
						serverName = serverName.Substring(0, serverName.IndexOf(":"));
					}
				}
				else // default to local server
				{
					serverName = Brareza.NS.Server.HostName;
					serverUrl = Brareza.NS.Server.BaseBrarezaUrl;
				}

				CoreAgentInstallParameters installParams = new CoreAgentInstallParameters();
				installParams.HostName				= serverName;
				installParams.BaseUrl				= serverUrl;
				installParams.UseWebProxy			= item.UsePreconfig;
				installParams.ShowStartMenu			= item.ShowOnStartMenu;
				installParams.ShowTrayIcon			= item.ShowTrayIcon;
				installParams.ShowAddRemove			= item.ShowAddRemove;
				installParams.UseClosestPackageServer = item.DownloadFromClosestPackageServer;
				installParams.Force32bitInstall = item.Force32bitInstall;

				// Installation path
				if( item.UsePath)
				{
					installParams.InstallationPath = item.InstallPath;
				}

				// Check for Diagnostic logging
				string extraParameters = string.Empty;
				// Additional parameters are split on single spaces. Any diagnostics or logging
				// switch, with either prefix and in any case, sets RegisterDiagnostics and is
				// dropped. The rest are joined back with spaces, so "-logging /x y" yields "/x y".
				if( item.AdditionalParams.Length > 0)
				{
					string[] addParams = item.AdditionalParams.Split(' ');
				
					for( int i = 0; i < addParams.Length; i++)
					{
						if( addParams[i].ToLower() == "-diagnostics" || addParams[i].ToLower() == "/diagnostics" ||
							addParams[i].ToLower() == "-logging" || addParams[i].ToLower() == "/logging" )
						{
							installParams.RegisterDiagnostics = true;
						}
						else
						{
							extraParameters = extraParameters + " " + addParams[i];
						}
					}
				}
				// Extra parameters
				if( extraParameters.Length > 0)
				{
					installParams.ExtraParameters = extraParameters.Trim();
				}

				// Finally ... lets push the agent
				System.Collections.ArrayList arrList = installParams.ParameterArray;
				bool adminAccount = item.UseAdminAccount;
				string headlessUser = item.AdminAccountUserName;
				string headlessPassword;
				// The stored admin password is decrypted with the "NS.ClientCredentials" key, and
				// a null result is passed on as an empty string.
				using (SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.ClientCredentials"))
				{
					headlessPassword = Brareza.NS.Utilities.BasicCrypto.DecryptStringFromBase64String(item.AdminAccountPassword, key);
					if (headlessPassword == null)
						headlessPassword = string.Empty;
				}

				// Push the agent if we have the domain
				if( targets.Count > 0  )
				{
					ClientPushMgr pushMgr = new ClientPushMgr();
					pushMgr.AsyncPushAgent(targets, arrList, adminAccount, headlessUser, headlessPassword);
				}
			}
			catch( Exception ex)
			{
				string text = string.Format("Unable to push agent to newly discovered machines. {0}", ex.Message);
				EventLog.ReportError(text);
			}
			
		}

		#endregion

		#region ManagementItem Overridables

		/// <summary>
		/// Each PushedMachines value must hold at least three ';'-separated parts in
		/// inputName;name;domain order, as OnRestoreState writes them. A shorter value makes
		/// GetValue throw.
		/// </summary>
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("agentPushPolicy");
			base.OnSaveState(xmlBuilder);
			xmlBuilder.WriteStartElement("listOfComputers");
			string[] strTemp;
			foreach (string guid in PushedMachines.Keys)
			{
				strTemp = PushedMachines[guid].ToString().Split(';');
				xmlBuilder.WriteStartElement("computer");
				xmlBuilder.WriteAttributeString("guid",guid);
				xmlBuilder.WriteAttributeString("name",strTemp.GetValue(1).ToString());
				xmlBuilder.WriteAttributeString("domain",strTemp.GetValue(2).ToString());
				xmlBuilder.WriteAttributeString("inputName",strTemp.GetValue(0).ToString());
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// The pushed-machine table is cleared and rebuilt from listOfComputers. A repeated guid
		/// makes Hashtable.Add throw.
		/// </summary>
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			base.OnRestoreState(restoreXmlElement);
			m_PushedMachines.Clear();
			XmlNodeList computerNodes = restoreXmlElement.SelectNodes("listOfComputers/computer");
			foreach (XmlNode computerNode in computerNodes)
			{
				m_PushedMachines.Add(computerNode.Attributes.GetNamedItem("guid").Value,
					string.Format("{0};{1};{2}",
					computerNode.Attributes.GetNamedItem("inputName").Value,
					computerNode.Attributes.GetNamedItem("name").Value,
					computerNode.Attributes.GetNamedItem("domain").Value));
			}
		}

		#endregion

		protected override void OnLoad()
		{
			base.OnLoad();

			LoadResourceTargets();
		}

		/// <summary>
		/// Adds the applies-to guids stored for this item that are not already present. Targets
		/// already in memory are kept and are not removed.
		/// </summary>
		private void LoadResourceTargets()
		{
			lock (ResourceTargets)
			{
				List<Guid> targets = DataAccessLayer<ItemDataAccessLayer>.Instance.spLoadItemAppliesTo(m_itemGuid);
				foreach (Guid resourceGuid in targets)
				{
					if (!ResourceTargets.Keys.Contains(resourceGuid))
					{
						ResourceTargets.Add(resourceGuid);
					}
				}
			}
		}

		/// <summary>
		/// The base save runs first, then the applies-to rows are rewritten from ResourceTargets.
		/// </summary>
		protected override void OnSave(bool existingItem)
		{
			base.OnSave(existingItem);

			SaveResourceTargets();
		}

		/// <summary>
		/// Each target's policy cache entry is invalidated, and a failure there is logged and
		/// skipped. The stored targets are then saved, or every applies-to row is deleted when the
		/// list is empty.
		/// </summary>
		private void SaveResourceTargets()
		{
			List<Guid> targets = new List<Guid>();
			foreach (Guid resourceGuid in ResourceTargets.Keys)
			{
				try
				{
					TargetPolicyCache.InvalidateTarget(resourceGuid);
				}
				catch (Exception ex)
				{
					EventLog.ReportInfo("Failed to invalidate collection policy cache for item: " + m_itemGuid.ToString() + " : " + ex.Message);
				}
				targets.Add(resourceGuid);
			}

			if (targets.Count > 0)
			{
				DataAccessLayer<ItemDataAccessLayer>.Instance.spSaveItemAppliesTo(m_itemGuid, targets);
			}
			else
			{
				DataAccessLayer<ItemDataAccessLayer>.Instance.spDeleteItemAppliesTo(m_itemGuid);
			}
		}

		#region ImportanceExportance  Members
		/// <summary>
		/// The existing targets are cleared and then refilled from the imported
		/// resourceTargets/resourceTarget guid attributes, skipping repeats. A malformed guid makes
		/// the Guid constructor throw.
		/// </summary>
		protected override void OnPreImport(XmlNode itemNode)
		{
			base.OnPreImport(itemNode);

			// Reset Targets
			ResourceTargets.Clear();

			// Load Targets
			XmlNodeList list = itemNode.SelectNodes("resourceTargets/resourceTarget");
			if ((list != null) && (list.Count > 0))
			{
				lock (ResourceTargets)
				{
					foreach (XmlNode node in list)
					{
						XmlAttribute attrib = node.Attributes["guid"];
						if (attrib != null)
						{
							Guid resourceGuid = new Guid(attrib.Value);
							if (!ResourceTargets.Keys.Contains(resourceGuid))
							{
								ResourceTargets.Add(resourceGuid);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the resourceTargets element only when at least one target exists. It uses the
		/// same element and attribute names that OnPreImport reads.
		/// </summary>
		protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);

			if (ResourceTargets.Count > 0)
			{
				xmlBuilder.WriteStartElement("resourceTargets");
				foreach (Guid resourceGuid in ResourceTargets.Keys)
				{
					xmlBuilder.WriteStartElement("resourceTarget");
					xmlBuilder.WriteAttributeString("guid", resourceGuid.ToString());
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
		}

		#endregion

		#region IScopeConsumer Members

		/// <summary>
		/// The target list is created empty on first access, so callers never receive null unless
		/// null is assigned through the setter.
		/// </summary>
		public IResourceTargetList ResourceTargets
		{
			get
			{	
				if (m_targets == null)
				{
					m_targets = new ResourceTargetList();
				}
				return m_targets;
			}
			set
			{
				m_targets = value;
			}
		}

		/// <summary>
		/// Like ResourceTargets, this collection is created empty on first read.
		/// </summary>
		public GuidCollection FilterCollectionGuids
		{
			get
			{
				if (m_filterGuids == null)
				{
					m_filterGuids = new GuidCollection();
				}
				return m_filterGuids;
			}
			set
			{
				m_filterGuids = value;
			}
		}

		/// <summary>
		/// Resolves this item's scope through TargetHelper, which OnSchedule also uses in its
		/// generic form for ComputerResource.
		/// </summary>
		public IResourceList ResolveResources()
		{
			return TargetHelper.EvaluateScopeConsumer(this);
		}

		#endregion
	}
}
