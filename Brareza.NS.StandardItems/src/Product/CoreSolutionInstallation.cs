/*
 * Installs, upgrades and loads the core solution product by overriding ProductInstallation hooks.
 * Load first runs the item-load SQL scripts from the core database config file, then hands off to
 * the base loader. A fresh install runs inside a security installation context. There, the base
 * install, the account management post-install work and the schema version write either commit or
 * roll back together in one database context. After that, the local computer's resource item is
 * found or created, its guid is stored in settings and in the database, agent web settings are
 * fixed and the agent is pushed to this machine. An upgrade runs a fixed sequence of steps, each
 * wrapped in a nested progress context whose work is estimated in OnMeasureUpgradeProduct.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Data;
using System.Net;
using System.Reflection;

using Microsoft.Win32;

using Brareza.Common;
using Brareza.Resource;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Performance;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.Security;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.AgentSettings;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Utilities;


namespace Brareza.NS.StandardItems.Product
{
	/// <summary>
	/// Represents the installation of core solution.
	/// </summary>
	[Guid("B79C4015-6AD8-4661-AF9F-278D7A69AB84")]
	public class CoreSolutionInstallation : ProductInstallation
	{
		// Data members
		#region "Private properties"
		[NonSerialized]
		private BrarezaResourceManager			m_resMgr				= null; 
		#endregion
		/// <summary>
		/// Compared against ProductGuid in InstallDefaultProductConfiguration, so the package
		/// refresh there runs only for an installation whose product guid equals this value.
		/// </summary>
		internal static Guid CoreSolnGuid = new Guid("D0E33520-C160-11D2-8612-00104B74A9DF");

		/// <summary>
		/// Adds no setup of its own; the lazily created resource manager is the only instance
		/// field.
		/// </summary>
		public CoreSolutionInstallation()
        {
		} // end of constructor CoreSolutionInstallation()

		/// <summary>
		/// This override assumes that a core database which has upgraded items exists, and it will read the sql stored procedures from the configuaration file and run them.
		/// Once that procedure is done the base Load funciton is called for loading the product. 
		/// </summary>
		/// <param name="itemGuid"></param>
		public override void Load(Guid itemGuid)
		{
            // Special handling for the CoreDatabase.config file. But only if we are in 
            // 'MODE_SRC_WORKSTATION' or 'MODE_SRC_DATABASE'
            if (SerializationContext.IsMode(SerializationMode.MODE_SRC_WORKSTATION, SerializationMode.MODE_SRC_DATABASE))
            {
                // load sql scripts for CoreDatabase and Install new CoreDatabase
                string strDir   = Path.Combine(Brareza.NS.Configuration.Core.InstallPath, "Config");    
                // The script file is expected at InstallPath\Config\CoreDatabase.config; if it is
                // absent, XmlDocument.Load throws and base.Load is never reached.
                string strSysDb = Path.Combine(strDir, "CoreDatabase.config");

                XmlDocument xdSysDb = new XmlDocument();
                xdSysDb.Load(strSysDb);

                // All scripts share one context and are committed together after the loop; an
                // exception from any script leaves the using block before Commit runs.
                using (DatabaseContext ctx = DatabaseContext.GetContext(true))
                {
                    // Selects every sql element under the database root whose name attribute is
                    // spItemLoad; with no matches nothing is executed but Commit still runs.
                    XmlNodeList nodes = xdSysDb.SelectNodes("database/sql[@name='spItemLoad']");
                    foreach (XmlNode node in nodes)
                    {
                        // The element's full inner text is sent as one command, unchanged.
                        string strSql		= node.InnerText;
                        using (IDbCommand cmdSysDb	= ctx.CreateCommand(strSql))
                        {
                            cmdSysDb.ExecuteNonQuery();
                        }
                    }
                    ctx.Commit();
                }
            }

            // Runs in every serialization mode; in the two source modes it runs only after the
            // scripts above have been committed.
            base.Load(itemGuid);
		} // end of function Load()


		public override void Import(XmlNode itemNode)
		{
			// This needs to be set here and in OnInstallProduct because the settings are not saved until after a product install.
			Configuration.Core.Settings["EnableNSEventLog"] = "false";
			base.Import(itemNode);
			// Sits outside any finally block, so if base.Import throws, this line is skipped and
			// the setting stays "false".
			Configuration.Core.Settings["EnableNSEventLog"] = "true";
		} // end of function Import()

		/// <summary>
		/// Only delegates; import behaviour is unchanged from the base class.
		/// </summary>
		protected override void OnPreImport(XmlNode itemNode)
		{
			base.OnPreImport (itemNode);
		} // end of function OnPreImport()


		protected override void OnMeasureInstallProduct(XmlNode installationNode)
		{
			base.OnMeasureInstallProduct (installationNode);

			// Reserves one unit of work under the name that UpgradeDbPostInstall later opens its
			// progress context with.
			NestedProgressContext.EstimateWork("UpgradeDbPostInstall", 1);
		} // end of function OnMeasureInstallProduct()

		public override void InstallProduct()
		{
			// Everything base.InstallProduct does runs while this security installation context is
			// open; the context is disposed when the base install returns or throws.
			using (SecurityInstallationContext.CreateContext(true))
			{
				base.InstallProduct();
			}
		} // end of function InstallProduct()

		
		protected override void OnInstallProduct_AccountManagement(XmlNode installationNode)
		{
			// Prepare for the AccountManagement upgrade
			AccountManagementUpgradeHelper upgradeHelper = new AccountManagementUpgradeHelper();
			// Initialize is called twice, here before the base account management install and
			// again before the resource-role pass, so each UpgradeRolesAndTrustees call follows
			// its own Initialize.
			upgradeHelper.Initialize();

			base.OnInstallProduct_AccountManagement (installationNode);

			// This needs to be done so that the Account Management node related items can be updated with the security
			// attributes. These security attributes will cause this schema to install the add/remove policy permission, and the checksum security role
			CoreSolutionHelper.CreateDefaultAccountManagementItems();

			// Upgrade the old roles and trustees before the non-resource items
			upgradeHelper.UpgradeRolesAndTrustees(true); 
			
			// Setup the current user as a secaurity principal..
			CoreSolutionHelper.UpdateCurrentUserSecurityTrusteeSid();

			// Prepare for the resource upgrade after non-resource items
			upgradeHelper.Initialize();

			// Upgrade the old reosurce roles and trustees after the non-resource items
			upgradeHelper.UpgradeRolesAndTrustees(false);

			// This needs to be done after the trustees have been written.
			CoreSolutionHelper.SetSecurityContextForCurrentUser(); 
		}
		
		/// <summary>
		///  Install the core solution.
		/// </summary>
		/// <param name="installationNode"></param>
		protected override void OnInstallProduct(XmlNode installationNode)
		{
			// Event logging is switched off before the database work starts and switched back on
			// in the finally block, whether the work commits or rolls back.
			Configuration.Core.Settings["EnableNSEventLog"] = "false";

			// The base install, the account management post-install and the schema version write
			// share this context; Commit is reached only when all three succeed.
			using (DatabaseContext dbContext = DatabaseContext.GetContext(true))
			{
				try
				{
					base.OnInstallProduct(installationNode);

					// Install account management
					InstallAccountManagementPostInstall(installationNode);

					UpgradeDbPostInstall();

					dbContext.Commit();
				}
				catch (Exception ex)
				{
					// On any failure the whole batch is rolled back, logged with the exception and
					// rethrown wrapped, so the resource creation and client push below never run.
					String message = "Upgrade of database, post install, was not fully successfull.";
					dbContext.Rollback();
					EventLog.ReportException(message, ex);
					throw new BrireRenException(message, ex);
				}
				finally
				{
					Configuration.Core.Settings["EnableNSEventLog"] = "true";
				}
			}

			// A second context opened after the first is disposed; the resource lookup must follow
			// the table and procedure creation done above.
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			{
				// Generate the resource item for this machine, this must be done after the database tables and procedures are created
				string command = @"
					select top 1 ResourceGuid from ResourceKey where KeyName=@KeyName and KeyValue=@KeyValue
				";

				//For backward compatiblity
				Guid resourceGuid = Guid.Empty;//Add backward compatibility, by looking for resource which has the default machine guid
				object result = null;
				string keyName = "name.domain";
				// The key value is the host name plus the upper-cased domain, for example host
				// "srv01" and domain "corp.local" give "srv01.CORP.LOCAL".
				string keyValue = Dns.GetHostName() + "." + Server.HostDomain.ToUpper();

				SqlCommand cmd = (SqlCommand)ctx.CreateCommand(command);

                cmd.Parameters.AddWithValue("@KeyName", keyName);
                // The lookup compares against the fully upper-cased value, "SRV01.CORP.LOCAL" in
                // the example; UpgradeResourceKeyValues upper-cases stored values the same way.
                cmd.Parameters.AddWithValue("@KeyValue", keyValue.ToUpper());

				// ExecuteScalar returns null when no row matches and DBNull when the column is
				// null; both leave resourceGuid as Guid.Empty.
				result = cmd.ExecuteScalar();
				if (result != null && result != DBNull.Value)
				{
					resourceGuid = new Guid(result.ToString());
				}

				// Opened writable because the found guid may be written back; if the key does not
				// exist, the registry is neither read nor written.
				using(RegistryKey brarezaKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\eXpress", true))
				{
					if(brarezaKey != null)
					{
						string guidKey = "MachineGuid";
						
						// When the database has no match, the guid falls back to the stored
						// MachineGuid value; a missing or empty value keeps Guid.Empty.
						if(resourceGuid == Guid.Empty)
						{
							string strGuid = (string) brarezaKey.GetValue(guidKey);
							if(strGuid != null && strGuid.Length > 0)
								resourceGuid = new Guid(strGuid);
						}
						else
						{
							// A guid found in the database overwrites the registry value in braced
							// upper-case form, for example "{0A1B...}".
							brarezaKey.SetValue(guidKey, resourceGuid.ToString("B").ToUpper());
						}
					}
				}


				Brareza.NS.ResourceManagement.Resource resource = null;

				// A guid from either source is used only if an item with that guid already exists;
				// otherwise a new resource is created.
				if(resourceGuid != Guid.Empty)
				{
					//First check that there is item with same guid
					if(Item.ItemExists(resourceGuid))
						resource = (Brareza.NS.ResourceManagement.Resource)Item.GetItem(resourceGuid);
				}

				if (null == resource)
				{
					// The new computer resource gets the guid found above, which may be Guid.Empty
					// when neither source supplied one.
					resource = (Brareza.NS.ResourceManagement.Resource)Brareza.NS.ResourceManagement.Resource.CreateInstance(ResourceType.ComputerTypeGuid,resourceGuid);
					resource.Name = Server.HostName;
					ResourceKey resourceKey = new ResourceKey();
					resourceKey.Name = keyName;
					resourceKey.Value = keyValue;
					resource.AddKey(resourceKey);

					ResourceKey rk2 = new ResourceKey();
					rk2.Name = "fqdn";
					// The second key holds the host name that DNS resolves for "LocalHost".
					rk2.Value = Dns.GetHostEntry("LocalHost").HostName;
					resource.AddKey(rk2);

					// Only a newly created resource is added to the all-scope collection; a
					// resource found by guid is left in its current scopes.
					resource.Create(Configuration.Core.ProductGuid);

					// Assign new resource to all scope collection
					ScopeHelper.AssignResourcesToAllScopeCollection(resource.Guid);
				}

				// Stored in braced "B" format whether the resource was found or newly created.
				Configuration.Core.Settings["NSResourceGuid"] = resource.Guid.ToString("B");


				// Takes ownership of the resource item for this server; the OwnerNSGuid condition
				// skips the write when the owner is already set.
				command = @"
						update Item set OwnerNSGuid=@OwnerNSGuid where Guid=@Guid and OwnerNSGuid <> @OwnerNSGuid 
				";
            
				cmd = (SqlCommand)ctx.CreateCommand(command);
				cmd.Parameters.AddWithValue("@Guid", resource.Guid);
				cmd.Parameters.AddWithValue("@OwnerNSGuid", Server.OwnerNSGuid);
				cmd.ExecuteNonQuery();


				// The same command object is reused for the stored procedure; Parameters.Clear is
				// needed so the two text-query parameters are not sent to it.
				cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spSetServerSettingGuids";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@Value", SqlDbType.UniqueIdentifier).Value = resource.Guid;
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = "NSResourceGuid";
				cmd.ExecuteNonQuery();
            }
	
			// Fixup settings on DFL2K3 - in agentweb directory and in clients directory - client upgradecore.asp too
			CoreSolutionHelper.FixAgentWeb();

			// push client out to the local machine
			PushClientToLocal();
		} // end of function OnInstallProduct()


		public override void InstallDefaultProductConfiguration()
		{
			base.InstallDefaultProductConfiguration();

			// CompareTo returns 0 only for equal guids, so the refresh is limited to the core
			// solution product.
			if(this.ProductGuid.CompareTo(CoreSolnGuid) == 0)
			{
				ProductInstallationHelper.NSPackageRefresh();
			}
		}

		protected override void OnMeasureUpgradeProduct(XmlNode installationNode)
		{
			// The weights are relative, so item upgrade (10000) and schedule recreation (2000)
			// dominate the progress bar against the one-unit steps.
			base.OnMeasureUpgradeProduct (installationNode);
        
			NestedProgressContext.EstimateWork("RemoveLegacyPackageVirtualDirectories", 1);
			NestedProgressContext.EstimateWork("UpgradeForwardingItems", 50);
			NestedProgressContext.EstimateWork("UpgradeCollectionUpdateSchedules", 1);
			NestedProgressContext.EstimateWork("UpgradeItems", 10000);
			NestedProgressContext.EstimateWork("RecreateAllSchedules", 2000);
			NestedProgressContext.EstimateWork("FixPermissionsForDetachedItems", 1);
			NestedProgressContext.EstimateWork("UpgradeDbPostUpdate", 1);
			NestedProgressContext.EstimateWork("UpdateResourceTargetOwners", 1);
		} // end of function OnMeasureUpgradeProduct()


		protected override void OnUpgradeProduct(XmlNode installationNode)
		{
			// The base upgrade runs before any of the core-specific steps below.
			base.OnUpgradeProduct (installationNode);

			NestedProgressContext context;

			context = NestedProgressContext.Execute("RemoveLegeacyPackageVirtualDirectories", "Remove package virtual directories under the old location.");
			// Each step disposes its progress context in finally even when it throws; an exception
			// that escapes a step ends the upgrade and skips every later step.
			try
			{
				CoreSolutionHelper.RemoveLegacyPackageVirtualDirectories();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpgradeForwardingItems", "Upgrade forwarding items");
			try
			{
				this.UpgradeForwardingItems();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpgradeCollectionUpdateSchedules", "Upgrade forwarding items");
			try
			{
				// UpgradeCollectionUpdateSchedules rethrows its failures, so an error here stops
				// the rest of the upgrade.
				UpgradeCollectionUpdateSchedules();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpgradeItems", "Upgrade items");
			try
			{
				UpgradeItems(new Guid("F58C3C2E-7C7B-4ECC-8DE0-77A3BBE95A9D"), Guid.Empty, true);
			}
			finally
			{
				context.Dispose();
			}

			// Create schedules
			context = NestedProgressContext.Execute("RecreateAllSchedules", "Create schedules.");
			try
			{
				// Schedules are recreated only after the item upgrade step has finished.
				ScheduleManager.RecreateAllSchedules();
			}
			finally
			{
				context.Dispose();
			}

			
			context = NestedProgressContext.Execute("FixPermissionsForDetachedItems", "Update permissions for detached items.");
			try
			{
				this.FixPermissionsForDetachedItems();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpgradeResourceKeyValues", "Upgrade Resource Key Values");
			try
			{
				// Failures here are logged inside UpgradeResourceKeyValues and do not stop the
				// remaining steps.
				this.UpgradeResourceKeyValues();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpgradeDbPostUpdate", "Write database schema version");
			try
			{
				UpgradeDbPostUpdate();
			}
			finally
			{
				context.Dispose();
			}

			context = NestedProgressContext.Execute("UpdateResourceTargetOwners", "Updates the owner of existing resource targets");
			try
			{
				AccountManagementUpgradeHelper.UpdateResourceTargetOwners();
			}
			finally
			{
				context.Dispose();
			}
		} // end of function OnUpgradeProduct()

        protected override void OnUpgradeDefaultProductConfiguration(XmlNode configurationNode)
        {
            base.OnUpgradeDefaultProductConfiguration (configurationNode);
        } // end of function OnUpgradeDefaultProductConfiguration()

        protected override void OnPreImportItemLocalizations(XmlNode itemNode)
        {
            base.OnPreImportItemLocalizations(itemNode);
        } // end of function OnPreImportItemLocalizations()

        protected override void OnInstallProductPostSecurity(XmlNode installationNode)
        {
			using (DatabaseContext dbContext = DatabaseContext.GetContext(true))
			{
				try
				{
				// The base work, owner item creation and the owner update are committed together
				// through the outer context.
				base.OnInstallProductPostSecurity(installationNode);
				
				ProductUpgrade.CreateOwnerItem();

				string sCommand = @"
						update Item set OwnerNSGuid=@OwnerNSGuid where Guid=@Guid and OwnerNSGuid <> @OwnerNSGuid 
					";
            
				using (DatabaseContext dbContextl = DatabaseContext.GetContext())
				{
					IDbCommand cmd = dbContextl.CreateCommand(sCommand);

					// Marks this installation item as owned by the current server, using the same
					// conditional update as the resource item in OnInstallProduct.
					dbContextl.AddParameter(cmd, "@Guid", DbType.Guid).Value = this.Guid;
					dbContextl.AddParameter(cmd, "@OwnerNSGuid", DbType.Guid).Value = Server.OwnerNSGuid;

					cmd.ExecuteNonQuery();
				}

				dbContext.Commit();
				}
				catch (Exception e)
				{
					// Only the exception message is kept; the thrown exception carries no inner
					// exception, unlike the one raised in OnInstallProduct.
					String sMsg = $"Failed on product install, post security configuration. ({e.Message})";
					dbContext.Rollback();
					EventLog.ReportError(sMsg);
					throw new BrireRenException(sMsg);
				}
			}
		} // end of function OnInstallProductPostSecurity()


		protected override void OnInstallProductPostDatabase(XmlNode installationNode)
		{
			// Every exception is logged and swallowed, so a failure here does not stop the rest of
			// the product install; a throw from the resource-type re-save skips the role upgrade.
			try
			{
				base.OnInstallProductPostDatabase(installationNode);

				if (!UpgradeDbPostCreate())
				{
					EventLog.ReportError("Upgrade of database, post creation, was not fully successfull.");
				}

				SecurityRoleManager.UpgradeRoles();
			}
			catch (Exception e)
			{
				EventLog.ReportException("Failed on product install, post database creation.", e);
			}
		} // end of function OnInstallProductPostDatabase()


        /// <summary>
        /// Overridden with an empty body, so no registration is performed for either value of
        /// bRegister.
        /// </summary>
        protected override void RegisterProductInstallation(bool bRegister)
        {
        } // end of function

		#region Upgrade Methods
		private void PushClientToLocal()
		{
			EventLog.ReportInfo("Pushing the client to the local machine", MethodBase.GetCurrentMethod().ReflectedType.ToString());

			string installFile;
			RemoteServiceMgr rsm;
			string machineName = "";

			try
			{
				RegistryKey hklm = Registry.LocalMachine;
				using (RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Brareza"))
				{
					// A missing HKLM\SOFTWARE\Brareza key throws, which the general catch below
					// logs as an error.
					if(key == null)
					{
						throw new BrireRenException(@"HKLM\SOFTWARE\Brareza registry key not found.");
					}

					rsm = new RemoteServiceMgr();
					installFile = Brareza.NS.Utilities.ClientPushMgr.GetClientServicePath();
					
					CoreAgentInstallParameters parameters = new CoreAgentInstallParameters();

					machineName = Server.HostName;
					parameters.HostName = Server.HostName;
					parameters.BaseUrl = Server.BaseBrarezaUrl;
					parameters.InstallationPath = InstallationHelper.RootInstallPath;
					parameters.ShowStartMenu = true;
					parameters.ShowTrayIcon = true;
						
					ArrayList list = parameters.ParameterArray;
					// Pushes the agent installation service to this server's own host name,
					// converting the parameter list to the string array PushService takes.
					rsm.PushService(machineName,"Brareza Agent Installation Service",installFile,
						(string[])list.ToArray(typeof(string)) ,"", "",Guid.Empty);
				


					// A per-server subkey named after the host is opened or created under the NS
					// client key.
					RegistryKey subKey = hklm.OpenSubKey(@"SOFTWARE\Brareza\eXpress\NS Client\NSs\" + machineName, true);
					if(subKey == null) 
						subKey = hklm.CreateSubKey(@"SOFTWARE\Brareza\eXpress\NS Client\NSs\" + machineName);
                
					// The 300 default is written only when no value exists, so an interval already
					// configured is kept.
					if(subKey.GetValue("ClientPoliciesRequestInterval") == null) 
						subKey.SetValue("ClientPoliciesRequestInterval", 300);
					subKey.Close();
				}
			} 
			catch (IOException)
			{
				EventLog.ReportWarning("Unable to push the client to the local computer. This type of failure can occur if a client push " + 
					"is currently in progress or has completed but some files are still locked. This problem can typically be solved by rebooting the computer.", 
					MethodBase.GetCurrentMethod().ReflectedType.ToString());
			}
			catch(Exception e)
			{
				EventLog.ReportError("Error in client push manager install handler: " + e.ToString(), MethodBase.GetCurrentMethod().ReflectedType.ToString());
			}
		} // end of function PushClientToLocal()


		/// <summary>
		/// Runs the procedure with no parameters; any database error propagates to the upgrade step
		/// that called it.
		/// </summary>
		private void FixPermissionsForDetachedItems()
		{
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				IDbCommand cmd = dbContext.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "spFixPermissionsForDetachedItems";
				cmd.ExecuteNonQuery();
			}
		} //end of FixPermissionsForDetachedItems


		/// <summary>
		/// Upper-cases every stored key value so stored values match the upper-cased lookups such
		/// as the one in OnInstallProduct; errors are logged and not rethrown.
		/// </summary>
		private void UpgradeResourceKeyValues()
		{
			try
			{
				using (DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					IDbCommand cmd = dbContext.CreateCommand();
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = "UPDATE ResourceKey SET KeyValue = UPPER( KeyValue )";
					cmd.ExecuteNonQuery();
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Failed to upgrade resource key values.", e);
			}
		} //end of UpgradeResourceKeyValues


		/// <summary>
		/// Copies the legacy "Always Refresh (min)" registry setting into the repetition of a fixed
		/// collection update schedule; a missing registry key ends the method quietly.
		/// </summary>
		private void UpgradeCollectionUpdateSchedules()
		{
			RegistryKey key = null;

			try
			{
				key = Registry.LocalMachine.OpenSubKey(@"Software\Brareza\eXpress\Notification Server\Collections Update");
				if (key == null)
				{
					return;
				}

				Hashtable map = new Hashtable();
				object setting;
      
				setting = key.GetValue("Always Refresh (min)");
				// Only a DWORD value arrives as int; a string or other value type is ignored and
				// nothing is upgraded.
				if (setting != null && setting is int)
				{
					map.Add(new Guid("{7838FF56-A02B-465e-9C32-0307E32F0A47}"), setting);
				}

				// For each collection updating.
				foreach (Guid guid in map.Keys)
				{
					// Waits on processor activity before each schedule is handled.
					ProcessorHelper.SuspendThreadOnProcessorActivity();

					if (Brareza.NS.ItemManagement.Item.ItemExists(guid))
					{
						//Load the schedule.
						CollectionUpdateSchedule collectionUpdateSchedule = ItemManagement.Item.GetItem<CollectionUpdateSchedule>(guid, ItemLoadFlags.Overwrite | ItemLoadFlags.WaitIfPending);
						string strVal = map[guid].ToString();

						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(collectionUpdateSchedule.ScheduleXml);
						// The schedule XML must have trigger duration and repetition attributes;
						// if either is absent the following dereference throws, and the outer
						// catch logs and rethrows it.
						XmlNode durationNode = xmlDoc.SelectSingleNode("//trigger/@duration");
						durationNode.InnerText = "1440"; // Run for 24 hours.
						XmlAttribute repetitionAtt = (XmlAttribute)xmlDoc.SelectSingleNode("//trigger/@repetition");
						string repetitionText = repetitionAtt.Value;
						// The registry minutes become the repetition text; for example a value of
						// 60 gives repetition "60" with duration "1440".
						repetitionAtt.Value = strVal;
						collectionUpdateSchedule.ScheduleXml = xmlDoc.OuterXml;

						collectionUpdateSchedule.Save();
					}
					else
					{
						// A schedule guid with no item is logged, and the loop continues with the
						// next entry.
						EventLog.ReportError($"Failed to upgrade the Collection Update schedules. Schedule {guid} not found.");
					}
				}
			}
			catch (Exception e)
			{
				EventLog.ReportError("Failed to upgrade the Collection Update schedules. " + e.ToString());
				throw new BrireRenException("Failed to upgrade the Collection Update schedules. " + e.ToString(), e);
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}
		} // end of UpgradeCollectionUpdateSchedules()


		public void UpgradeForwardingItems()
		{
			string msg;

			try
			{
				// Resolves the guids of every non-resource item of one fixed class.
				GuidCollection leafItems = ItemQuery.ResolveGuids(
					ItemQueryTransform.Encode(
						"SELECT Guid FROM vNonResourceItem WHERE ClassGuid = 'E3877CFE-A3CB-4118-8E9E-7BA8A09356A8'"));

				// Move the items to the attube log folder
				var attuneFolderGuid = new Guid("336f7423-0c7a-4d60-b29c-bce0375b494c");

				foreach (Guid itemGuid in leafItems)
				{
					ProcessorHelper.SuspendThreadOnProcessorActivity();
					// Move to the log folder
					Folder.MoveToFolder(itemGuid, attuneFolderGuid);
                    try
                    {
                        // ForwardingItem stays out of the build (its replication engine is absent), so its upgrade is found by name.
                        IItem forwardingItem = Item.GetItem(itemGuid);
                        // GetMethod with only a name finds a public method; if none exists, the
                        // item is moved but not upgraded.
                        MethodInfo upgradeForwardingItem = forwardingItem.GetType().GetMethod("UpgradeForwardingItem");
                        if (upgradeForwardingItem != null)
						{
							// Upgrade the forwarding item.
							upgradeForwardingItem.Invoke(forwardingItem, null);
						}
					}
					catch (Exception e)
					{
						// A failure while loading or upgrading a single item is logged, and the
						// loop goes on to the next item.
						msg = String.Format("Failed to save forwarding items from product '{0}'. [{1}]", ProductGuid, e.Message);
						EventLog.ReportError(msg);
					}
				}
			}
			catch (Exception e)
			{
				msg = String.Format("Failed to upgrade forwarding items from product '{0}'. [{1}]", ProductGuid, e.Message);
				EventLog.ReportException(msg, e);
			}
		}

		private void UpgradeDbPostInstall()
		{
			// Opens its own progress context under the name reserved in OnMeasureInstallProduct.
			using (NestedProgressContext.Execute("UpgradeDbPostInstall", "Write database schema version"))
			{
				CoreSolutionHelper.WriteDbSchemaVersion();
			}
		}

		/// <summary>
		/// Has no progress context of its own because OnUpgradeProduct wraps the call in one.
		/// </summary>
		private static void UpgradeDbPostUpdate()
		{
			CoreSolutionHelper.WriteDbSchemaVersion();
		}

		/// <summary>
		/// Re-saves resource types and always returns true, so the caller's error branch depends on
		/// exceptions alone.
		/// </summary>
		private bool UpgradeDbPostCreate()
		{
			CoreSolutionHelper.ResaveResourceTypes();

			return true;
		}
        #endregion

        #region Account Management

		private void InstallAccountManagementPostInstall(XmlNode installationNode)
		{
			// The eleven fixed items are loaded writable once and reused for every handler below.
			var items = Item.GetItems<IItem>(new List<Guid>
			        {
			            new Guid("BFDE9864-CE6E-4967-AD65-74330AB925E5"),
			            new Guid("BED70F1C-E57D-4a3e-9C57-A574E4F65F08"),
			            new Guid("8C6EE22E-4D8E-4023-B4E2-BD6E71E55E54"),
			            new Guid("1CD73D4F-5314-4153-9F90-F962EB75BB59"),
			            new Guid("82F11F33-7D3E-465f-8D45-5623A19F76B2"),
			            new Guid("E3E8D360-E2BD-471a-8445-A7AE3F9D74E6"),
			            new Guid("AF853B50-FBA5-4336-B1B9-8142292E301C"),
			            new Guid("002C0595-449E-4183-98B6-A20D27FE91F4"),
			            new Guid("0F2FFD4C-FF8A-448d-8045-57B25B397782"),
			            new Guid("37BF11AB-F62A-4b21-8DDB-5EB6DC04AD54"),
			            new Guid("55CE3566-3208-4295-95C2-14F4779BEB92")
			        }, ItemLoadFlags.Writeable);

			ItemCollection resourceTypeItems =
				ItemHelper.GetItemsByInterface(typeof(IResourceTypeEventHandlerItem).GUID);

			// Every item implementing the resource-type event handler interface receives an
			// OnResourceTypeCreate call for each of the eleven items.
			foreach (IResourceTypeEventHandlerItem item in resourceTypeItems)
			{

				foreach (IItem nonResourceItem in items)
				{
					// translate lower-cases A to F and strips braces from @guid, so an attribute
					// such as "{ABC1...}" matches the lower-case, brace-free text from
					// Guid.ToString().
					XmlNode node = installationNode.SelectSingleNode(
						"accountManagementItems/item[translate(@guid, 'ABCDEF{}', 'abcdef')='" + nonResourceItem.Guid.ToString().ToLowerInvariant() + "']/scopeCollectionSecurity/security");

					if (node != null)
					{
						// Only items that are ResourceTypeItem get the security node; the others
						// are still passed to the handler.
						var res = nonResourceItem as ResourceTypeItem;
						if (res != null)
						{
							res.ScopeCollectionSecurityNode = node;
						}
					}

					// A failing handler-item pair is logged and skipped without stopping the other
					// pairs.
					try
					{
						item.OnResourceTypeCreate(nonResourceItem);
					}
					catch (Exception x)
					{
						EventLog.ReportException(
							$"Failed to process IResourceTypeEventHandlerItem subscriber for item {nonResourceItem.Guid}", x);
					}
				}
			}
		}

		#endregion

		#region "Utility methods"

		/// <summary>
		/// Created on first use under a lock on this instance; the field is NonSerialized, so after
		/// deserialization it starts null and is created again here.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock(this)
				{
					if (m_resMgr == null)
					{
						// Within this getter, ReflectedType yields the CoreSolutionInstallation
						// type.
						m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
					}
				}
				return m_resMgr;
			}
		}
		#endregion
	} // end of class CoreSolutionInstallation

	
	/// <summary>
    /// Product entity class - serves as link between folder structure and the core solution.
    /// </summary>
	[Guid("5DC93420-F234-46c9-AA17-654A909C2434")]
	public class CoreSolution : Product
	{
		/// <summary>
		/// Adds no members or setup beyond what Product provides.
		/// </summary>
		public CoreSolution()
        {
		} // end of constructor CoreSolution()
	} // end of class CoreSolution
} // end of namespace Brareza.NS.StandardItems.Product
