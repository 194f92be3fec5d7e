/*
 * Registers package servers, tracks the status of each package on each package server, and builds
 * the policy XML a package server agent downloads. On a schedule it loads candidate computers with
 * their OS details through a SQL table-valued function. It merges the Guids that every registered
 * selector item picks from that list, adds each one as a package server, and then runs a stored
 * procedure whose returned server/package pairs have their cached codebases invalidated. A client
 * message holding a PkgSvrStatusEvent either updates one package's status and codebases directly,
 * or is a summary that is bulk-loaded into temp tables and handed to stored procedures. Every
 * status path first passes a static per-server, per-package timestamp check that drops messages
 * older than one already applied. Config requests are throttled by a static counter, then written
 * as ClientPolicy XML from core settings and a stored procedure's package rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using System.Threading;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Utilities.DataTableHelper;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Exceptions;
using Brareza.NS.ClientMessaging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.AgentManagement;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.SiteServer.PackageServer;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.Common;
using Brareza.Common.Caching;
using Brareza.Common.Threading;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Caching;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Brareza.NS.StandardItems.PackageServer
{
	/// <summary>
	/// The fixed Guid attribute gives the class a stable COM-visible identity; the class combines
	/// message handling from ClientConfigEventPolicy with the OnSchedule pass from IItemScheduling.
	/// </summary>
	[Guid("55DDDA22-CE2D-41b4-91D8-D0D3D98C25D9")]
	public class PkgSvrEventPolicy : ClientConfigEventPolicy, IItemScheduling
	{
		# region Query classes
		/// <summary>
		/// Row shape that LINQ to SQL fills from the table-valued function; the bracketed names map
		/// the function's columns whose names contain spaces.
		/// </summary>
		private sealed class ClientOSInfoRecord
		{
			[Column] public Guid Guid;
			[Column(Name="[OS Name]", CanBeNull = false)] public string OS_Name;
			[Column(Name="[OS Version]", CanBeNull = false)] public string OS_Version;
			[Column(Name="[OS Primary Language]")] public int OS_Primary_Language;
			[Column(Name="[OS Sub Language]")] public int OS_Sub_Language;
			[Column(Name="[System Type]", CanBeNull = false)] public string System_Type;
			[Column(Name="[OS Revision]")] public string OS_Revision;
		};

		/// <summary>
		/// Minimal read-only DataContext over a connection owned by the caller's DatabaseContext;
		/// it exists only to call the mapped SQL function.
		/// </summary>
		private sealed class Db : DataContext
		{
			public Db(IDbConnection cn) : base(cn)
			{
				// With tracking and deferred loading off, materialized rows are not cached or
				// watched by the context, which is all a query-only context needs.
				ObjectTrackingEnabled = false;
				DeferredLoadingEnabled = false;
			}

			/// <summary>
			/// IsComposable marks this as a table-valued function call, so the returned IQueryable
			/// can be extended with Select and run as one SQL statement.
			/// </summary>
			[Function(IsComposable = true)]
			private IQueryable<ClientOSInfoRecord> fnGetSiteServicesToRecreateIncludeClientOSInfo(Guid? resourceType, string agentName)
			{
				// GetCurrentMethod passes this method's own MethodInfo, so LINQ to SQL calls the
				// SQL function with this method's name and passes the arguments in the declared
				// order.
				return CreateMethodCallQuery<ClientOSInfoRecord>(this,
					(MethodInfo)MethodBase.GetCurrentMethod(),
					resourceType, agentName);
			}

			/// <summary>
			/// ToArray runs the query immediately while the connection is open, so the returned
			/// read-only collection is a complete snapshot that stays usable after the Db is
			/// disposed.
			/// </summary>
			public ReadOnlyCollection<ClientOSInfo> GetSiteServicesToRecreateIncludeClientOSInfo(Guid? resourceType, string agentName)
			{
				return new ReadOnlyCollection<ClientOSInfo>(
					fnGetSiteServicesToRecreateIncludeClientOSInfo(resourceType, agentName).
					Select(item => new ClientOSInfo(
						item.Guid, item.OS_Name, item.OS_Version, 
						item.OS_Primary_Language, item.OS_Sub_Language,
						item.System_Type, item.OS_Revision)).
					ToArray());
			}
		}
		# endregion Query classes

		private enum CodebasesSource
		{
			PackageServersInSite,
			NotificationServer,
			AllCodebases
		}

		/// <summary>
		/// Base scheduling runs first; the rest of the pass shares one DatabaseContext, and any
		/// exception is logged and swallowed so a failed pass never reaches the scheduler.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			base.OnSchedule(identifier);
			// update registered resources
			try
			{
				ReadOnlyCollection<ClientOSInfo> allPackageServers;
				using( DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					using (Db db = new Db(dbContext.Connection))
					{
						// The candidate list is loaded once and the same snapshot is handed to
						// every selector, so no selector needs its own query.
						allPackageServers = db.GetSiteServicesToRecreateIncludeClientOSInfo(PackageServiceResource.PackageServiceResourceTypeGuid, "Package Server");
					}

					// Union is deferred and removes duplicates, so a Guid picked by two selectors
					// is added only once, and each selector's sequence is enumerated only when the
					// foreach below runs.
					IList<SiteServicesToRecreateSelectorItem> providers = ItemHelper.GetItemsByClass<SiteServicesToRecreateSelectorItem>();
					IEnumerable<Guid> candidates = null;

					foreach(SiteServicesToRecreateSelectorItem provider in providers)
					{
						if (candidates != null)
							candidates = candidates.Union(
								provider.Selector(PackageServiceResource.PackageServiceResourceTypeGuid, "Package Server", allPackageServers)
								);
						else
							candidates = provider.Selector(PackageServiceResource.PackageServiceResourceTypeGuid, "Package Server", allPackageServers);
					}

					foreach (Guid psGuid in candidates)
					{
						// Empty Guids are skipped, and each add has its own try, so one failing
						// server is logged and the rest are still added.
						if (psGuid != Guid.Empty)
						{
							try
							{
								SWDSupport.AddPackageServer(psGuid);
							}
							catch (Exception ex)
							{
								EventLog.ReportException("Unable to add newly discovered package server to Package Servers collection", ex);
							}
						}
					}

					// do codebases -for a package server
					// delete invalid codebases
					Hashtable hashPkgCodebases = new Hashtable();

					// The procedure's rows are read as (package server Guid, package Guid); the
					// loop groups them by package, keeping each server only once per package.
					using (SqlCommand cmd = dbContext.CreateCommand() as SqlCommand)
					{
						cmd.CommandText = "spDeleteInvalidPackageServerCodebases";
						cmd.CommandType = CommandType.StoredProcedure;
						using (IDataReader rdr = cmd.ExecuteReader())
						{
							bool hasMoreRecords = true;
							// NextResult moves through every result set the procedure returns, and
							// rows with a NULL in either column are skipped instead of failing
							// GetGuid.
							while (hasMoreRecords)
							{
								while (rdr.Read())
								{
									if (rdr.IsDBNull(0) || rdr.IsDBNull(1))
										continue;

									Guid pkgSvrGuid = rdr.GetGuid(0);
									Guid pkgGuid = rdr.GetGuid(1);

									// The Hashtable indexer returns null for an unknown key, which
									// is how the first row for a package creates its list; rows
									// (S1,P1), (S2,P1), (S1,P1) end as P1 → [S1, S2].
									GuidCollection packageServers = (GuidCollection)hashPkgCodebases[pkgGuid];

									if (packageServers == null)
									{
										packageServers = new GuidCollection();
										hashPkgCodebases[pkgGuid] = packageServers;
									}

									if (!packageServers.Contains(pkgSvrGuid))
									{
										packageServers.Add(pkgSvrGuid);
									}
								}

								hasMoreRecords = rdr.NextResult();
							}
						}
					}

					foreach (DictionaryEntry codebaseInfo in hashPkgCodebases)
					{
						GuidCollection psGuids = (GuidCollection) codebaseInfo.Value;
						Guid pkgGuid = (Guid) codebaseInfo.Key;
						// Each package server's site service drops its cached codebases for this package.
						foreach (Guid serverGuid in psGuids)
						{
							// The codebase cache is keyed by the package service's site service
							// Guid, so each server computer Guid is first mapped through the
							// relation cache to that site service.
							Guid psrvGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(serverGuid, Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid));
							PackageCodebaseCache.InvalidatePackageServicePackage(psrvGuid, pkgGuid);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logged without rethrowing, so the next scheduled pass still runs.
				EventLog.ReportException("An error occured whilst attempting to update the package servers collection and/or codebases", ex);
			}
		}

		/// <summary>
		/// Messages without a PkgSvrStatusEvent go to the base class. The Type text chooses the
		/// path: Summary and CompleteSummary go to ProcessSummaryNSE, and any other value is a
		/// single-package status whose text is stored as the status. Any failure is logged and
		/// rethrown wrapped.
		/// </summary>
		protected override void OnClientMessage(ClientMessage message)
		{
			XmlNode messageStatusNode = null;
			// The message's resource is the package server computer, and its creation date is what
			// the ordering check compares against.
			Guid packageServerGuid = message.ResourceGuid;
			DateTime messageCreatedDate = message.ActualCreatedDate;

			try
			{
				messageStatusNode = message.Body.
					SelectSingleNode(".//PkgSvrStatusEvent");

				if (messageStatusNode == null)
				{
					// Not a package server message, forget about it.
					base.OnClientMessage(message);
					return;
				}

				// Resolved up front so the single-package path can invalidate this site service's
				// cached codebases once the update has committed.
				Guid psrvGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(packageServerGuid, 
					Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid));

				XmlNode node = null;

				node = messageStatusNode.
					SelectSingleNode(".//Type");

				if (node == null)
					throw new BrireRenException("Failed to get Type node in PkgSvrStatusEvent.");

				string type = node.InnerText;

				// The third argument makes the match case-insensitive; the two summary types
				// differ only in the complete flag, which adds the missing-package step.
				if ( String.Compare(type, "Summary", true) == 0 )
				{
					// Old Summary tag
					ProcessSummaryNSE(packageServerGuid, (XmlElement)messageStatusNode, false, messageCreatedDate);
				}
				else if ( String.Compare(type, "CompleteSummary", true) == 0 )
				{
					// Complete Summary Tag
					ProcessSummaryNSE(packageServerGuid, (XmlElement)messageStatusNode, true, messageCreatedDate);
				}
				else
				{
					node = messageStatusNode.SelectSingleNode(".//PackageId");

					if (node == null)
						throw new BrireRenException("Failed to get PackageId node in PkgSvrStatusEvent.");

					// A malformed PackageId makes the Guid constructor throw; the catch below logs
					// it and rethrows it wrapped.
					Guid packageGuid = new Guid(node.InnerText);
				
					node = messageStatusNode.SelectSingleNode(".//PackageVersion");

					if (node == null)
						throw new BrireRenException("Failed to get PackageVersion node in PkgSvrStatusEvent.");

					string pkgVersion = node.InnerText;
					
					node = messageStatusNode.SelectSingleNode(".//Description");
                    
					string description = "";

					if (node != null)
						description = node.InnerText;

					// The check runs before any write, and it also records this message's date, so
					// an older message for the same server and package that arrives later is
					// dropped here without touching the database.
					if(!CanUpdatePackageServerPackage(packageServerGuid, packageGuid, messageCreatedDate))
                    {
                        EventLog.ReportVerbose(String.Format("A message for package server:{0}, package:{1} has been received out of order. It will be ignored.", packageServerGuid, packageGuid));
                        return;
                    }

					// isManaged stays false when the IsManaged node is absent or is not text
					// bool.TryParse accepts, so the size node is only required for managed
					// packages.
					bool isManaged = false;
					long packageSize = 0;
					node = messageStatusNode.SelectSingleNode(".//IsManaged");
					if ( node != null && bool.TryParse(node.InnerText, out isManaged) )
					{
						if ( isManaged )
						{
							node = messageStatusNode.SelectSingleNode(".//size");
							if ( node == null )
								throw new BrireRenException("Failed to get the size node for a package which is marked manage in the PkgSvrStatusEvent.");
							// long.Parse throws on a non-numeric size, as on the summary path.
							packageSize = long.Parse(node.InnerText);
						}
					}

					// All status writes below share this context and take effect together at
					// Commit; an exception before Commit skips it.
					using (DatabaseContext context = DatabaseContext.GetContext(true))
					{
						if ( isManaged )
						{
							// For a managed package the reported version and size are written to
							// the latest SWDPackage row before this server's status row is
							// updated.
							ManagedPackageUpdate(packageServerGuid, pkgVersion, packageGuid, packageSize);
						}
						
						// Now update the status
						SqlCommand cmd = context.CreateCommand() as SqlCommand;
						bool bUpdatePkgRef = false;
						bool bIsCBEnabled = false;
						
						// A "Codebase Enabled" report, matched case-insensitively, is stored as
						// status Ready and turns on the codebase refresh; any other type text is
						// stored verbatim as the status.
						if (String.Compare(type, "Codebase Enabled", true) == 0)
							bIsCBEnabled = true;

						// Only an existing row for this package and server is updated; if none
						// exists, nothing is inserted.
						string strCommandText = "UPDATE SWDPackageServer\r\n\t\t\t\t\t\t\t  "
							+ "SET Version = @Version, Status = @Status, Description = @Description\r\n\t\t\t\t\t\t\t  "
							+ "WHERE PackageId = @PackageGuid\r\n\t\t\t\t\t\t\t  "
							+ "AND PkgSvrId = @PackageServerGuid";

						cmd.CommandType = CommandType.Text;
						cmd.CommandText = strCommandText;

						cmd.Parameters.AddWithValue("@Version", pkgVersion);
						cmd.Parameters.AddWithValue("@Status", (bIsCBEnabled ? "Ready" : type));
						cmd.Parameters.AddWithValue("@Description", description);
						cmd.Parameters.AddWithValue("@PackageGuid", packageGuid);
						cmd.Parameters.AddWithValue("@PackageServerGuid", packageServerGuid);
						cmd.ExecuteNonQuery();

						// The join uses the latest package row, so after the update above a server
						// reporting version 3 while the latest is 4 is first set Ready and then
						// set to Stale codebase.
						if (bIsCBEnabled)
						{
							// mark old version as 'Stale codebase' as the new codebase entry will deffo be a later version package
							strCommandText =
                                    "UPDATE SWDPackageServer\r\n" +
                                    "\t\t\t\t\t\t\t\tSET Status = 'Stale codebase'\r\n" + 
                                    "\t\t\t\t\t\t\t\tFROM SWDPackage\r\n" +
                                    "\t\t\t\t\t\t\t\tJOIN SWDPackageServer ON SWDPackage.PackageId = SWDPackageServer.PackageId AND _Latest = 1\r\n" + 
                                    "\t\t\t\t\t\t\t\tWHERE SWDPackageServer.PkgSvrId = @PackageServerGuid\r\n" +
                                    "\t\t\t\t\t\t\t\tAND SWDPackageServer.PackageId = @PackageGuid\t\r\n" +
                                    "\t\t\t\t\t\t\t\tAND SWDPackage.[Package Version] != SWDPackageServer.Version ";

							cmd.CommandType = CommandType.Text;
							cmd.CommandText = strCommandText;
							// The command object is reused, so the previous statement's parameters
							// are cleared before binding this one's.
							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("@PackageGuid", packageGuid);
							cmd.Parameters.AddWithValue("@PackageServerGuid", packageServerGuid);
							cmd.ExecuteNonQuery();
						}

						if (bIsCBEnabled)
						{
							// Update package codebases
							cmd.CommandText = "DELETE FROM SWDPackageCodebase "
									+ "WHERE PackageId = @PackageGuid "
									+ "AND Source = @PackageServerGuid ";

							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("@PackageGuid", packageGuid);
							cmd.Parameters.AddWithValue("@PackageServerGuid", packageServerGuid);
							cmd.ExecuteNonQuery();

							XmlNodeList codeBaseNodes;
							// This path is relative to the PkgSvrStatusEvent element, so only
							// Codebase elements under its direct Source children count, unlike the
							// descendant searches above.
							codeBaseNodes = messageStatusNode.SelectNodes("Source/Codebase");
							if( codeBaseNodes != null && codeBaseNodes.Count > 0 )
							{
								// For a managed package the same URLs also replace the
								// package-level codebases, those with no Source.
								if ( isManaged )
								{
									ManagedPackageCodebaseUpdate(packageGuid, codeBaseNodes);
								}
								StringBuilder sql = new StringBuilder();
								sql.Append("INSERT INTO SWDPackageCodebase ( PackageId, URL, Source, Snapshot ) ");
								sql.Append("VALUES ( @PackageId, @Url, @Source, @Snapshot ) ");

								cmd.CommandText = sql.ToString();
								cmd.Parameters.Clear();
								cmd.Parameters.AddWithValue("@PackageId", packageGuid);
								cmd.Parameters.AddWithValue("@Source", packageServerGuid);
								// The two string parameters are created once and only their values
								// change per element; GetAttribute returns an empty string for a
								// missing attribute, so an absent snapshot is stored as an empty
								// string.
								cmd.Parameters.Add("@Url", SqlDbType.NVarChar, 255);
								cmd.Parameters.Add("@Snapshot", SqlDbType.NVarChar, 255);

								foreach (XmlElement e in codeBaseNodes)
								{
									cmd.Parameters["@Url"].Value = e.GetAttribute("href");
									cmd.Parameters["@Snapshot"].Value = e.GetAttribute("snapshot");
									cmd.ExecuteNonQuery();
								}
							}

							if ( isManaged )
							{
								// Stamps the latest package row with the database server's current
								// time through a separate command on the same context.
								string spName = @"
                                        UPDATE SWDPackage
                                            SET DistPointsLastUpdated = GetDate()
                                            WHERE PackageId = @PackageGuid
                                            AND _Latest = 1 ";
								SqlCommand command = context.CreateCommand(spName) as SqlCommand;
								command.CommandType = CommandType.Text;
								command.Parameters.AddWithValue("@PackageGuid", packageGuid);
								command.ExecuteNonQuery();
							}

							// update agent installed state
							bUpdatePkgRef = true;
						}

						// Only a codebase-enabled report sets the flag, and it invalidates the
						// cached entries of this item's own policy and target policy.
						if (bUpdatePkgRef)
						{
							PolicyCache.InvalidatePolicy(Guid);
							TargetPolicyCache.InvalidatePolicy(Guid);
						}
						context.Commit();
					}
					// Runs after Commit, for every single-package status, so the next read of this
					// site service's codebases for the package reloads from the database.
					PackageCodebaseCache.InvalidatePackageServicePackage(psrvGuid, packageGuid);
				}
			}
			catch (Exception ex)
			{
				// The "B" format puts the Guid in braces; the error is rethrown so the caller sees
				// the message failed.
				string errMsg = String.Format("Unable to process the event message from resource {0}.",
					packageServerGuid.ToString("B"));
				EventLog.ReportException(errMsg, ex);
				throw new BrireRenException(errMsg, ex);
			}
		}

		/// <summary>
		/// Collects each Codebase element's href and snapshot attributes in document order, then
		/// hands the pairs to the overload that writes them.
		/// </summary>
		private static void ManagedPackageCodebaseUpdate(Guid packageGuid, XmlNodeList codeBaseNodes)
		{
			List<KeyValuePair<string, string>> codeBases = new List<KeyValuePair<string, string>>();
			foreach ( XmlElement e in codeBaseNodes )
			{
				codeBases.Add(new KeyValuePair<string, string>(e.GetAttribute("href"), e.GetAttribute("snapshot")));
			}
			ManagedPackageCodebaseUpdate(packageGuid, codeBases as IEnumerable<KeyValuePair<string, string>>);
		}

		/// <summary>
		/// Replaces a package's package-level codebases: the delete selects only rows with a NULL
		/// Source, and the inserts leave Source unset, so rows recorded against package servers are
		/// not touched.
		/// </summary>
		private static void ManagedPackageCodebaseUpdate(Guid packageGuid, IEnumerable<KeyValuePair<string, string>> codebases)
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = context.CreateCommand() as SqlCommand;

				StringBuilder sql = new StringBuilder();

				sql.Append("DELETE FROM SWDPackageCodebase ");
				sql.Append("WHERE [PackageId] = @PackageId ");
				// only delete the codebases from package (source in nul), leave the package server based codebases alone
				sql.Append("AND Source IS NULL ");

				cmd.CommandText = sql.ToString();
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.AddWithValue("@PackageId", packageGuid);
				cmd.ExecuteNonQuery();

				sql = new StringBuilder();

				sql.Append("INSERT INTO SWDPackageCodebase ( PackageId, URL , Snapshot) ");
				sql.Append("VALUES ( @PackageId, @Url, @Snapshot ) ");

				cmd.CommandText = sql.ToString();
				// The URL parameter is sized 255 * 2 = 510 characters here, while the
				// server-sourced insert above uses 255.
				cmd.Parameters.Add("@Url", SqlDbType.NVarChar, 255 * 2);
				cmd.Parameters.Add("@Snapshot", SqlDbType.NVarChar, 255);

				foreach ( KeyValuePair<string,string> codeBase in codebases )
				{
					cmd.Parameters["@Url"].Value = codeBase.Key;
					cmd.Parameters["@Snapshot"].Value = codeBase.Value;
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Writes the reported version and size only when the latest package row holds a different
		/// version. When a row changes, every other server's row for the package is set to Not
		/// Ready, while the reporting server's row is not. Example: latest is 4 and S1 reports 5,
		/// so other servers go Not Ready; if S2 then reports 5, the versions match, nothing changes
		/// and nothing is reset.
		/// </summary>
		private static void ManagedPackageUpdate(Guid resourceGuid, string pkgVersion, Guid packageGuid, long packageSize)
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				StringBuilder sql = new StringBuilder();

				sql.Append("UPDATE SWDPackage ");
				sql.Append("SET [Package Version] = @PackageVersion, [Package Size] = @PackageSize ");
				sql.Append("WHERE PackageId = @PackageGuid ");
				sql.Append("AND _Latest = 1 and [Package Version] <> @PackageVersion");

				SqlCommand cmd = context.CreateCommand(sql.ToString()) as SqlCommand;
				cmd.CommandText = sql.ToString();
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@PackageVersion", pkgVersion);
				cmd.Parameters.AddWithValue("@PackageSize", packageSize);
				cmd.Parameters.AddWithValue("@PackageGuid", packageGuid);
				int packageChanged = cmd.ExecuteNonQuery();
				if ( packageChanged > 0 )
				{
					cmd.CommandText = @"UPDATE SWDPackageServer SET [Status] = N'Not Ready' WHERE PackageId = @PackageGuid AND PkgSvrId <> @PackageServerGuid";
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@PackageGuid", packageGuid);
					cmd.Parameters.AddWithValue("@PackageServerGuid", resourceGuid);
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Applies a summary in fixed steps: Ready, Invalid, NotReady, missing packages when
		/// complete, then codebases. Each step bulk-loads a # temp table and runs a stored
		/// procedure named for it. Temp tables belong to one connection, so every step uses cn.
		/// managedPkgGuids is filled in the Ready step and read in the codebase step.
		/// </summary>
		private void ProcessSummaryNSE(Guid packageServerGuid, XmlElement pkgSvrStatusEventElement, bool complete, DateTime messageCreatedDate)
		{
			IDataLoaderConnection cn = new BatchSqlClientConnection();

			try
			{
				cn.Open();

				// newPkgGuids holds only packages that passed the ordering check and is used for
				// cache invalidation; modifiedPkgGuids holds every package the summary names,
				// including skipped ones.
				GuidCollection newPkgGuids = new GuidCollection();
				GuidCollection modifiedPkgGuids = new GuidCollection();
				Brareza.Common.Collections.Generic.ISet<Guid> managedPkgGuids = new Set<Guid>();

				IDataLoaderInserter inserter = null;

				XmlNodeList pkgList = pkgSvrStatusEventElement.SelectNodes("Ready/Package");
				string strId;
				Guid id;

				// The table is created only when there are ready packages, and it is dropped at
				// the end of this block because the missing-package step creates a #PackageInfo of
				// its own.
				if ( pkgList.Count > 0 )
				{
					// We copy our package data into a table an use it for all queries
					// Create table for the ready packages
					cn.ExecuteSQLNoResults("CREATE TABLE #PackageInfo ( PackageId uniqueidentifier, Version int, Status nvarchar(20) NULL ) ");
					cn.OpenInserter("#PackageInfo", out inserter, false);

					bool isManaged;
					foreach (XmlElement pkgElm in pkgList)
					{
						strId = pkgElm.GetAttribute("guid").ToString();
						id = new Guid(strId);
						modifiedPkgGuids.Add(id);

						// modifiedPkgGuids is filled before this check, so a package skipped as
						// out of order still counts as present for the missing-package step.
						if(!CanUpdatePackageServerPackage(packageServerGuid, id, messageCreatedDate))
						{
							EventLog.ReportVerbose(String.Format("A ready package message for package server:{0}, package:{1} has been received out of order. It will be ignored.", packageServerGuid, id));
							continue;
						}

						newPkgGuids.Add(id);

						// Id and version are passed as attribute strings; the Status column is
						// left unset for ready packages.
						inserter.SetColumn("PackageId", strId);
						inserter.SetColumn("Version", pkgElm.GetAttribute("version"));

						// A managed package must carry a size; a missing or non-numeric size
						// throws out of this method into OnClientMessage's handler, after the
						// finally below disposes the connection.
						if ( !string.IsNullOrEmpty(pkgElm.GetAttribute("IsManaged"))
							&& bool.TryParse(pkgElm.GetAttribute("IsManaged"), out isManaged)
							&& isManaged
							)
						{
							if ( string.IsNullOrEmpty(pkgElm.GetAttribute("size")) )
								throw new BrireRenException("Size attribute missing on managed package.");
							managedPkgGuids.Add(id);
							ManagedPackageUpdate(packageServerGuid, pkgElm.GetAttribute("version"), id, long.Parse(pkgElm.GetAttribute("size")));
						}

						inserter.AddRow();
					}

					inserter.CommitBatch();
					inserter.Close();
					inserter = null;

					// The server Guid's default hyphenated format is placed inside quotes in the
					// EXEC text.
					cn.ExecuteSQLNoResults(string.Format("EXEC spUpdatePackageServerReadyPackages '{0}'", packageServerGuid.ToString()));
					cn.ExecuteSQLNoResults("DROP TABLE #PackageInfo ");
				}

				// The same pattern is used for invalid packages, which carry only a description.
				pkgList = pkgSvrStatusEventElement.SelectNodes("Invalid/Package");

				// Do we have any packages to update?
				if (pkgList.Count > 0)
				{
					// We copy our package data into a table an use it for all queries
					cn.ExecuteSQLNoResults("CREATE TABLE #DisabledPackageInfo ( PackageId uniqueidentifier, Description nvarchar( 255 ) ) ");
					cn.OpenInserter("#DisabledPackageInfo", out inserter, false);

					foreach (XmlElement pkgElm in pkgList)
					{
						strId = pkgElm.GetAttribute("guid").ToString();
						id = new Guid(strId);
						modifiedPkgGuids.Add(id);

						if(!CanUpdatePackageServerPackage(packageServerGuid, id, messageCreatedDate))
						{
							EventLog.ReportVerbose(String.Format("An invalid package message for package server:{0}, package:{1} has been received out of order. It will be ignored.", packageServerGuid, id));
							continue;
						}

						newPkgGuids.Add(id);

						inserter.SetColumn("PackageId", strId);
						inserter.SetColumn("Description", pkgElm.GetAttribute("description"));
						inserter.AddRow();
					}

					inserter.CommitBatch();
					inserter.Close();
					inserter = null;
					cn.ExecuteSQLNoResults(string.Format("EXEC spUpdatePackageServerInvalidPackages '{0}'", packageServerGuid.ToString()));
					cn.ExecuteSQLNoResults("DROP TABLE #DisabledPackageInfo ");
				}

				// Not-ready packages carry both a status and a description into their own temp
				// table.
				XmlNodeList notReadyList = pkgSvrStatusEventElement.SelectNodes("NotReady/Package");

				// Do we have any packages to update?
				if (notReadyList.Count > 0)
				{
					// We copy our package data into a table an use it for all queries
					cn.ExecuteSQLNoResults("CREATE TABLE #NotReadyPackageInfo ( PackageId uniqueidentifier, Status nvarchar( 20 ), Description nvarchar( 255 ) ) ");
					cn.OpenInserter("#NotReadyPackageInfo", out inserter, false);

					foreach (XmlElement pkgElm in notReadyList)
					{
						strId = pkgElm.GetAttribute("guid").ToString();
						id = new Guid(strId);
						modifiedPkgGuids.Add(id);
						
						if(!CanUpdatePackageServerPackage(packageServerGuid, id, messageCreatedDate))
						{
							EventLog.ReportVerbose(String.Format("A not ready package message for package server:{0}, package:{1} has been received out of order. It will be ignored.", packageServerGuid, id));
							continue;
						}

						newPkgGuids.Add(id);

						inserter.SetColumn("PackageId", strId);
						inserter.SetColumn("Status", pkgElm.GetAttribute("status"));
						inserter.SetColumn("Description", pkgElm.GetAttribute("description"));
						inserter.AddRow();
					}

					inserter.CommitBatch();
					inserter.Close();
					inserter = null;
					cn.ExecuteSQLNoResults(string.Format("EXEC spUpdatePackageServerNotReadyPackages '{0}'", packageServerGuid.ToString()));
					cn.ExecuteSQLNoResults("DROP TABLE #NotReadyPackageInfo ");
				}

				// Only for a complete summary: every package the summary named is loaded, even
				// when that list is empty, and the missing-package procedure runs against that
				// set.
				if ( complete )
				{
					// Update packages that are missing
					// create table for the missing packages
					cn.ExecuteSQLNoResults("CREATE TABLE #PackageInfo ( PackageId uniqueidentifier ) ");
					cn.OpenInserter("#PackageInfo", out inserter, false);

					foreach (Guid pkgGuid in modifiedPkgGuids)
					{
						strId = pkgGuid.ToString();
						inserter.SetColumn("PackageId", strId);
						inserter.AddRow();
					}

					inserter.CommitBatch();
					inserter.Close();
					inserter = null;

					cn.ExecuteSQLNoResults(string.Format("EXEC spUpdatePackageServerMissingPackages '{0}'", packageServerGuid.ToString()));
					cn.ExecuteSQLNoResults("DROP TABLE #PackageInfo ");
				}

				//*****************************************************************
				// Update codebases
				//*****************************************************************

				// Check for codebases first to avoid exceptions when there are no
				// codebases specified in the messages
				XmlNodeList cbList = pkgSvrStatusEventElement.SelectNodes("Ready/Package/Codebase");
				// Groups the href and snapshot pairs by package, for managed packages only, so
				// each package's package-level list is replaced in a single call.
				MultiDictionary<Guid, KeyValuePair<string, string>> codeBases = new MultiDictionary<Guid, KeyValuePair<string, string>>();
				if (cbList.Count > 0)
				{
					cn.ExecuteSQLNoResults("CREATE TABLE #CodebaseInfo ( PackageId uniqueidentifier, URL nvarchar( 255 ), Snapshot nvarchar( 255 ) ) ");
					cn.OpenInserter("#CodebaseInfo", out inserter, false);
				
					foreach (XmlElement cbElm in cbList)
					{
						Guid packageGuid = new Guid(cbElm.ParentNode.Attributes[ "guid" ].InnerText);
						// The same message date already passed this check for the package in the
						// Ready step, and the >= comparison lets it pass again here.
						if(!CanUpdatePackageServerPackage(packageServerGuid, packageGuid, messageCreatedDate))
						{
							EventLog.ReportVerbose(String.Format("A codebase update message for package server:{0}, package:{1} has been received out of order. It will be ignored.", packageServerGuid, packageGuid));
							continue;
						}

						inserter.SetColumn("PackageId", cbElm.ParentNode.Attributes["guid"].InnerText );
						inserter.SetColumn("URL", cbElm.GetAttribute("href"));
						inserter.SetColumn("Snapshot", cbElm.GetAttribute("snapshot"));

						if ( managedPkgGuids.Contains(packageGuid) )
						{
							codeBases.Add(packageGuid, new KeyValuePair<string, string>(cbElm.GetAttribute("href"), cbElm.GetAttribute("snapshot")));
						}

						inserter.AddRow();
					}

					inserter.CommitBatch();
					inserter.Close();
					inserter = null;
					cn.ExecuteSQLNoResults(string.Format("exec spUpdatePackageServerPackageCodebases '{0}'", packageServerGuid.ToString()));
					cn.ExecuteSQLNoResults("DROP TABLE #CodebaseInfo ");
				}

				// Runs after the server-level codebase procedure; each call opens its own
				// DatabaseContext rather than using cn.
				foreach ( KeyValuePair<Guid, Brareza.Common.Collections.Generic.ISet<KeyValuePair<string, string>>> kvp in codeBases )
				{
					ManagedPackageCodebaseUpdate(kvp.Key, kvp.Value);
				}

				// now clear all codebases from cache for package server
				Guid psrvGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(packageServerGuid,
					Item.GetItem<SiteServiceController>(PsController.PackageServiceGuid));
				// Only accepted packages are invalidated, so skipped out-of-order entries keep
				// their cached codebases.
				PackageCodebaseCache.InvalidatePackageServicePackages(psrvGuid,newPkgGuids);
			}
			finally
			{
				// Disposed in finally, so the connection is released whether the summary succeeds
				// or throws.
				if (cn != null)
					((IDisposable)cn).Dispose();
			}
		}

		public override bool CacheConfigXml
		{
			get { return false; }
		}

		/// <summary>
		/// Created on first use by ResMgr and excluded from serialization.
		/// </summary>
		[NonSerialized]
		BrarezaResourceManager m_resMgr = null;

		/// <summary>
		/// Static across all instances, so it counts config requests in flight for the whole
		/// process.
		/// </summary>
		private static int m_currentRequests = 0;

		/// <summary>
		/// Throttles concurrent calls, reads the package server settings, loads this server's
		/// package rows, and writes a ClientPolicy element that holds the Packages list followed by
		/// a PackageServer settings element.
		/// </summary>
		public override void OnBuildClientConfigXml2(Guid workstationGuid, XmlNode requestDocumentElement, XmlTextWriter xmlBuilder)
		{
			// Config version default
			int configVersion = 0;
			DataTable codebaseTable = new DataTable();

			try
			{
				// max concurrent requests
				int maxPkgSvrConfigRequests = Core.MaxPkgSvrConfigRequests;
				// The counter is incremented before the limit check, and the finally always
				// decrements it, including when the limit throws. With a maximum of 10, an
				// eleventh concurrent call raises the count to 11, throws, and brings it back to
				// 10.
				if (Interlocked.Increment(ref m_currentRequests) > maxPkgSvrConfigRequests)
					throw new NSComException(
						String.Format("The maximum number of package server policy requests has been reached. Tune the core setting \"MaxPkgSvrConfigRequests\" for optimal performance.  Current maximum is {0}.", maxPkgSvrConfigRequests),
						ErrorCode.NFYSVR_E_NOT_READY);

				// Anonymous Access
				bool allowAnonAccess = StringUtils.IsTrueText(Core.Settings["PkgSvrAnonymousAccess"].ToString());
				// Create Local ACC
				bool createLocalACC = StringUtils.IsTrueText(Core.Settings["PkgSvrCreateLocalACC"].ToString());
				// Create Domain ACC
				bool createDomainACC = StringUtils.IsTrueText(Core.Settings["PkgSvrCreateACCOnDC"].ToString());
				// Download from NS only
				bool downloadFromNSOnly = StringUtils.IsTrueText(Core.Settings["PkgSvrDownloadFromNSOnly"].ToString());
				// Re-enable Local ACC
				bool reenableLocalACC = StringUtils.IsTrueText(Core.Settings["PkgSvrReenableLocalACC"].ToString());
				// Publish HTTP
				bool publishHTTP = StringUtils.IsTrueText(Core.Settings["PkgSvrPublishHTTP"].ToString());
				// Publish HTTPS
				bool publishHTTPS = StringUtils.IsTrueText(Core.Settings["PkgSvrPublishHTTPS"].ToString());
				// Publish UNC
				bool publishUNC = StringUtils.IsTrueText(Core.Settings["PkgSvrPublishUNC"].ToString());
				// Delete files after (seconds)
				int deleteFilesAfter = Int32.Parse(Core.Settings["PkgSvrDeleteFilesAfter"].ToString(), CultureInfo.InvariantCulture);
				// Warn about expiring credentials (days)
				int accExpiryWarning = Int32.Parse(Core.Settings["PkgSvrNotifyACCExpiryBeforeDays"].ToString(), CultureInfo.InvariantCulture);

				// When neither HTTPS nor UNC is enabled, HTTP is forced on; with all three false
				// the output still publishes over HTTP.
				if (!publishHTTPS && !publishUNC) publishHTTP = true;

				// Get config version attribute
				XmlNode configVersionNode = requestDocumentElement.Attributes.GetNamedItem("configVersion");

				if (configVersionNode != null)
				{
					if (StringUtils.IsNumeric(configVersionNode.InnerText))
					{
						configVersion = Int32.Parse(configVersionNode.InnerText, CultureInfo.InvariantCulture);
					}
				}

				// The procedure's columns are read by position in BuildPackageServerClientPolicy,
				// so their order must stay in step with those indexes.
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand cmd = context.CreateCommand("spGetPackageServerPackages") as SqlCommand;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@PackageServerGuid", workstationGuid);

					SqlDataAdapter adapter = new SqlDataAdapter(cmd);
					adapter.Fill(codebaseTable);
				}

				//----------------------------------------------------------------
				// Now build the config XML for the package server
				//----------------------------------------------------------------

				xmlBuilder.WriteStartElement("ClientPolicy");
				xmlBuilder.WriteAttributeString("agentClsid", "Brareza.AeXNSCPkgSvr");
				xmlBuilder.WriteAttributeString("version", "2");

				BuildPackageServerClientPolicy(codebaseTable, configVersion, xmlBuilder, workstationGuid);

				xmlBuilder.WriteStartElement("PackageServer");

				xmlBuilder.WriteAttributeString("pkgSvrDwonloadFromNSOnly", downloadFromNSOnly ? "1" : "0");
				xmlBuilder.WriteAttributeString("pkgSvrCleanup", deleteFilesAfter.ToString());
				xmlBuilder.WriteAttributeString("publishUNC", publishUNC ? "true" : "false");
				// HTTP is reported as published whenever either HTTP or HTTPS is on.
				xmlBuilder.WriteAttributeString("publishHTTP", (publishHTTP || publishHTTPS) ? "true" : "false");
				xmlBuilder.WriteAttributeString("publishHTTPS", publishHTTPS ? "true" : "false");
				xmlBuilder.WriteAttributeString("allowAnonAccess", allowAnonAccess ? "true" : "false");
				xmlBuilder.WriteAttributeString("createACC", createLocalACC ? "true" : "false");
				xmlBuilder.WriteAttributeString("reenableACC", reenableLocalACC ? "true" : "false");
				xmlBuilder.WriteAttributeString("createACCOnDC", createDomainACC ? "true" : "false");
				xmlBuilder.WriteAttributeString("accExpiryWarning", accExpiryWarning.ToString());
				xmlBuilder.WriteEndElement();
				xmlBuilder.WriteEndElement();
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				EventLog.ReportException(
					string.Format("Failed to generate package server config for {0}", workstationGuid.ToString("B")), ce);
				throw;
			}
			catch (Exception ex)
			{
				EventLog.ReportException(string.Format("Failed to generate package server config for {0}", workstationGuid.ToString("B")), ex);
				throw new BrireRenException(string.Format("Failed to get ClientConfigXml for Package Server."), ex);
			}
			finally
			{
				Interlocked.Decrement(ref m_currentRequests);
			}
		}

		/// <summary>
		/// Writes nothing, not even an empty Packages element, when no rows are returned. Duplicate
		/// rows for the same package id in column 0 are removed first, so each package appears
		/// once.
		/// </summary>
		private static void BuildPackageServerClientPolicy(DataTable codebaseTable, int configVersion, XmlTextWriter xmlBuilder, Guid packageServer)
		{
			Guid packageGuid = Guid.Empty;
			short priority = 0;
			string fileStore = String.Empty;
			Guid originator = Guid.Empty;

			try
			{
				if (codebaseTable.Rows.Count > 0)
				{

					DataTableHelper.DataTableDistinctSelector distinctSelector = new DataTableHelper.DataTableDistinctSelector();
					distinctSelector.RemoveDuplicateRows(ref codebaseTable, new string[] { codebaseTable.Columns[0].ColumnName });

					xmlBuilder.WriteStartElement("Packages");
					foreach (DataRow row in codebaseTable.Rows)
					{
						packageGuid = (Guid)row[0];

						xmlBuilder.WriteStartElement("Package");
						xmlBuilder.WriteAttributeString("id", packageGuid.ToString("B"));
						xmlBuilder.WriteAttributeString("name", DataTableFieldHelper.SafeReadDbField(row, 1, string.Empty).ToString());
						xmlBuilder.WriteAttributeString("version", DataTableFieldHelper.SafeReadDbField(row, 4, string.Empty).ToString());
						// A NULL priority defaults to 1. The mapping is 0 → low, 2 → high, and 1
						// or any other value → normal, and the cast expects a smallint column.
						priority = (short)DataTableFieldHelper.SafeReadDbField(row, 5, (short)1);

						switch (priority)
						{
							case 0:
								xmlBuilder.WriteAttributeString("priority", "low");
								break;
							case 2:
								xmlBuilder.WriteAttributeString("priority", "high");
								break;
							case 1:
							default:
								xmlBuilder.WriteAttributeString("priority", "normal");
								break;
						}

						// fileStore is written only when column 6 holds a non-empty value.
						fileStore = DataTableFieldHelper.SafeReadDbField(row, 6, string.Empty).ToString();

						if (fileStore.Length > 0)
							xmlBuilder.WriteAttributeString("fileStore", fileStore);

						// Version 2 or later adds version, size and originator from columns 3, 7
						// and 8.
						if (configVersion >= 2)
						{
							xmlBuilder.WriteAttributeString("packageVersion", DataTableFieldHelper.SafeReadDbField(row, 3, string.Empty).ToString());
							xmlBuilder.WriteAttributeString("packageSize", DataTableFieldHelper.SafeReadDbField(row, 7, string.Empty).ToString());
							xmlBuilder.WriteAttributeString("originator", DataTableFieldHelper.SafeReadDbField(row, 8, string.Empty).ToString());

							// Column 10 must hold a uniqueidentifier or NULL for this unboxing;
							// the external location in column 9 is written only when that
							// originator is the requesting server itself.
							originator = (Guid)DataTableFieldHelper.SafeReadDbField(row, 10, Guid.Empty);
							if (originator == packageServer)
								xmlBuilder.WriteAttributeString("externalPackageLocation", DataTableFieldHelper.SafeReadDbField(row, 9, string.Empty).ToString());
						}

						xmlBuilder.WriteEndElement();
					}
					xmlBuilder.WriteEndElement();
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to generate package server client policy", ex);
				throw;
			}
		}

		/// <summary>
		/// Updates the NSPkgSvrConfigWarning Event Table.
		/// </summary>
		/// <param name="resource">The resource of the package server.</param>
		/// <param name="statusText">The status being reported.</param>
		/// <param name="statusCode">The status code being reported.</param>
		private static void UpdatePkgSvrConfigEventTable(Guid resource, string statusText, int statusCode)
		{
			// The event row carries the status code, formatted with the invariant culture, and the
			// status text; a failure to report is logged as a warning and not rethrown.
			try
			{
				DataClassRow row = new DataClassRow();

				row.AddColumn(new DataClassColumn("StatusCode", statusCode.ToString(CultureInfo.InvariantCulture)));
				row.AddColumn(new DataClassColumn("Status", statusText));

				Brareza.NS.Logging.EventLog.ReportEvent(Core.NSPkgSvrConfigWarningDataClassGuid, row);
			}
			catch (Exception e)
			{
				EventLog.ReportWarning(string.Format("Unable to update the package server request event table (Reason: {0})", e.ToString()));
			}
		}

		/// <summary>
		/// Parses the "schema" resource string into a new XmlDocument on every read.
		/// </summary>
		protected override XmlNode EventSchemas
		{
			get
			{
				BrarezaResourceManager resMgr = ResMgr;
				XmlDocument schemas = new XmlDocument();
				schemas.LoadXml(resMgr.GetString("schema"));
				return schemas;
			}
		}

		/// <summary>
		/// Lazily creates the resource manager under a lock on this instance, so concurrent first
		/// reads create only one.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(typeof(Brareza.NS.StandardItems.PackageServer.PackageServer));
					}
				}
				return m_resMgr;
			}
		}

		private static bool IsSitesDefined()
		{
			return SiteSubnetRelationCache.SitesExist;
		}

		/// <summary>
		/// The key joins the server and package Guids with a dot. The first message for a pair is
		/// accepted and its date recorded. A later one is accepted and recorded if it was created
		/// at or after the stored date, and rejected if it is older, leaving the stored date as it
		/// was. The whole check-and-set runs under syncRootStatic.
		/// </summary>
		private static bool CanUpdatePackageServerPackage(Guid packageServerGuid, Guid packageGuid, DateTime messageCreatedDate)
		{
			string cacheKey = String.Format(
				"{0}.{1}",
				packageServerGuid.ToString(),
				packageGuid.ToString());

			DateTime lastMessageCreatedDate = DateTime.MinValue;
			bool ret = false;

			lock (syncRootStatic)
			{
				if (!PkgSvrPackageStatusEventTimeCache.TryGetValue(cacheKey, out lastMessageCreatedDate))
				{
					ret = true;
					PkgSvrPackageStatusEventTimeCache[cacheKey] = messageCreatedDate;
				}
				else
				{
					if(messageCreatedDate >= lastMessageCreatedDate)
					{
						ret = true;
						PkgSvrPackageStatusEventTimeCache[cacheKey] = messageCreatedDate;
					}
				}
			}

			return ret;
		}

		private static NSCache<string, DateTime> pkgSvrPackageStatusEventTimeCache = null;
		/// <summary>
		/// Double-checked creation under syncRootStatic makes sure only one named cache instance is
		/// created.
		/// </summary>
		private static NSCache<string, DateTime> PkgSvrPackageStatusEventTimeCache
		{
			get
			{
				if (pkgSvrPackageStatusEventTimeCache == null)
				{
					lock (syncRootStatic)
					{
						if (pkgSvrPackageStatusEventTimeCache == null)
						{
							pkgSvrPackageStatusEventTimeCache = new NSCache<string, DateTime>("PkgSvrPackageStatusEventTimeCache");
						}
					}
				}

				return pkgSvrPackageStatusEventTimeCache;
			}
		}

		/// <summary>
		/// Guards both the cache's creation and the check-and-set in CanUpdatePackageServerPackage.
		/// </summary>
		static private object syncRootStatic = new Object();

		private static void PrepareAreSupportedClientOSCommand(SqlCommand cmd, ReadOnlyCollection<ClientOSInfo> aCandidates)
		{
			// Prepare SQL statement with parameters
			// Wrap each candidate in a SELECT clause that invokes a deterministic function returning 0 or 1
			// UNION values returned by each statement to get a single result set
			// select <param> where dbo.fnIsSupportedClientOS(<param>, <param>) = 1 union select <param> where ...
			StringBuilder sql = new StringBuilder();


			// Prepare params
			for (int i = 0; i < aCandidates.Count; i++)
			{
				ClientOSInfo osInfo = aCandidates[i];

				string iAsString = i.ToString();

				SqlParameter p1 = new SqlParameter("@id_" + iAsString, SqlDbType.UniqueIdentifier);
				SqlParameter p2 = new SqlParameter("@sOSName_" + iAsString, SqlDbType.NVarChar, 64);
				SqlParameter p3 = new SqlParameter("@sOSRevision_" + iAsString, SqlDbType.NVarChar, 64);

				p1.Value = osInfo.Guid;
				p2.Value = osInfo.OSName;
				// A null revision is sent as DBNull, because a parameter whose Value is null is
				// treated as not supplied.
				p3.Value = osInfo.OSRevision == null ? (object)DBNull.Value : osInfo.OSRevision;

				// Add param instances
				cmd.Parameters.Add(p1);
				cmd.Parameters.Add(p2);
				cmd.Parameters.Add(p3);

				// Add select clause for a function returning 0 or 1
				sql.Append("select ");
				sql.Append(p1.ParameterName); // id column
				sql.Append(" where dbo.fnIsSupportedClientOS(");
				sql.Append(p2.ParameterName);
				sql.Append(',');
				sql.Append(p3.ParameterName);
				sql.Append(") = 1");

				// union statement except last one
				sql.Append("\nunion\n");
			}

			// Removes the separator appended after the last select, seven characters, so the
			// statement does not end in a dangling union.
			if (sql.Length > 0)
				sql.Length -= "\nunion\n".Length;

			cmd.CommandText = sql.ToString();
		}

		/// <summary>
		/// Rejects an empty resource type, an empty agent name and a null list. An empty list
		/// returns an empty array without a database call. Otherwise it returns the Guids of
		/// candidates that dbo.fnIsSupportedClientOS accepts, with ToArray reading every row before
		/// the reader is disposed.
		/// </summary>
		private static Guid[] SelectSupportedWindowsPackageServersToRecreate(Guid resourceType, string agentName, ReadOnlyCollection<ClientOSInfo> aCandidates)
		{
			if (resourceType == Guid.Empty) throw new ArgumentNullException("resourceType");
			if (string.IsNullOrEmpty(agentName)) throw new ArgumentNullException("agentName");
			if (aCandidates == null) throw new ArgumentNullException("aCandidates");

			Guid[] retVal;

			if (aCandidates.Count == 0)
				retVal = new Guid[] { };
			else
			using (var ctx = DatabaseContext.GetContext())
			using (var cmd = (SqlCommand)ctx.CreateCommand())
			{
				PrepareAreSupportedClientOSCommand(cmd, aCandidates);

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					retVal =
						reader.
						Cast<IDataRecord>().
						Select(rc => rc.GetGuid(0)).
						ToArray();
				}
			}

			return retVal;
		}
	} // class
} // namespace
