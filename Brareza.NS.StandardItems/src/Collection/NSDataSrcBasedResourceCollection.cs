using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.Resources;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.DataSource;
using Brareza.DataSource.Exceptions;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Parameters;
using Brareza.Reporting.DataSource;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.NS.StandardItems.Collection
{	
	[Serializable]
	[System.Runtime.InteropServices.Guid("08f3803e-211d-4efb-89b0-3f4f4fa0cacb")]
	public class NSDataSrcBasedResourceCollection : NSResourceCollectionBase, IDataSourceManagementItem  // DataSource Collection
	{
		public static readonly Guid ResourceCollectionEditCollectionContextMenuGuid = new Guid ("{117677C9-364B-48c7-B5AC-94C72970170F}");


		public static readonly Guid RESOURCE_DATA_SOURCE_CLASS_GUID = new Guid("A8D23C9D-61EC-4e9e-A148-3175A2416F88");

		public static readonly Guid RAW_SQL_DATA_SOURCE_CLASS_GUID = new Guid("B29BA3F7-CC80-4988-A341-D8471B05EA1D");



		#region Membership Update Support
		/// <summary>
		/// Runs pre-run, then either a delta or a full pass, then post-run, and returns the time
		/// the membership was evaluated. Pre-run and post-run failures are logged and skipped. A
		/// circular reference in pre-run aborts the whole update.
		/// </summary>
		protected override DateTime UpdateMembershipCore(ICollectionUpdateMessage updateMessage)
		{
			// call base update first
			base.UpdateMembershipCore(updateMessage);

			// resources matching criteria defined by query
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling("DataSourceBasedCollection", "UpdateMembershipCore") )
			{
				if ( profiler != null )
					CodeProfiler.AttachFunctionParameter(profiler, "itemGuid", Guid);

				try 
				{
					bool needDeltaUpdate = false;
					EventLog.ReportProfile(string.Format("Starting collection membership update pre-run processing for the collection '{0}'.", Guid));
					try 
					{
						if ( profiler != null )
							CodeProfiler.AttachFunctionParameter(profiler, "updateStage", "PreRun");

						UpdateMembershipCore_PreRun(updateMessage);
					}
					catch (BrireRenCollectionCircularRefException)
					{
						// A circular collection reference cannot be evaluated, so it is rethrown
						// instead of being logged like other pre-run errors.
						throw;
					}
					catch (Exception ex)
					{
						EventLog.ReportException(string.Format("An unhandled exception has occurred during the Pre-run phase of collection membership update for the collection '{0}'. Continue with the remaining update process.", Guid), ex);
					}

					// evaluate this collection
					DateTime collectionEvaluationTime = DateTime.Now;

					CollectionUpdateScheduleMessage schMessage = updateMessage as CollectionUpdateScheduleMessage;
					// Delta is used only when a scheduled message enables it and the collection
					// has been updated before. Every other message type gets a full rebuild.
					if ( schMessage != null && schMessage.EnableDeltaUpdate && !NeverBeenUpdated )
					{
						needDeltaUpdate = true;
					}
					else
					{
						needDeltaUpdate = false;
					}

					if ( needDeltaUpdate == true )
					{
						// try the deltaUpdate
						CodeProfiler.AttachFunctionParameter(profiler, "updateType", "DeltaUpdate");

						EventLog.ReportProfile(string.Format("Starting delta collection membership update for collection '{0}'.", Guid));
						try
						{
							collectionEvaluationTime = DeltaUpdateMembership();
						}
						catch (BrireRenInvalidCollectionQueryException)
						{
							// Invalid-query errors pass through unwrapped so callers can tell them
							// apart; all other errors are wrapped.
							throw;
						}
						catch (Exception ex)
						{
							throw new BrireRenException("Delta membership update failed.", ex);
						}
					}
					else
					{
						CodeProfiler.AttachFunctionParameter(profiler, "updateType", "FullUpdate");

						EventLog.ReportProfile(string.Format("Starting full collection membership update for collection '{0}'.", Guid));
						try
						{
							collectionEvaluationTime = FullUpdateMembership();
						}
						catch (BrireRenInvalidCollectionQueryException)
						{
							throw;
						}
						catch (Exception ex)
						{
							throw new BrireRenException("Full membership update failed.", ex);
						}
					}


					EventLog.ReportProfile(string.Format("Starting collection membership update post-run processing for the collection '{0}'.", Guid));
					try 
					{
						if ( profiler != null )
							CodeProfiler.AttachFunctionParameter(profiler, "updateStage", "PostRun");

						UpdateMembershipCore_PostRun(updateMessage);
					}
					catch (Exception ex)
					{
						EventLog.ReportException(string.Format("An unhandled exception has occurred during the Post-run phase of collection membership update for the collection '{0}'. Continue with the remaining update process.", Guid), ex);
					}

					return collectionEvaluationTime;
				}
				catch (Brareza.DataSource.Exceptions.DataSourceException exception)
				{
					// wrap the squawk in an BrireRenException and throw it back
					string text = string.Format (
						"Unable to update the membership for the collection '{0}'. The collection's data source failed to run."
						, Guid);

					// Data source failures not already wrapped by the passes above are reported as
					// a membership update failure for this collection.
					throw new Brareza.NS.Exceptions.BrireRenException (text, exception);
				}
			}
		}

		
		/// <summary>
		/// Update the resource membership for this DataSource based collection after 
		/// trying to run the query contains in DataSource.
		/// This is the full membership update, the whole membership is out-dated 
		/// and need to be rebuilt from the base scope.
		/// </summary>
		/// <returns></returns>
		protected virtual DateTime FullUpdateMembership()
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("DataSourceBasedCollection", "FullUpdateMembership"))
			{
				if ( profiler != null )
					CodeProfiler.AttachFunctionParameter(profiler, "itemGuid", Guid);

				DateTime collMembershipUpdateTime;
				try 
				{
					// Execute query and add resources matching query
					if ( DataSource != null )
					{
						if ( DataSource.CanRun == true )
						{
							// Row limiting is switched off so the membership includes every row.
							// The previous setting is restored in finally, even when the run
							// fails.
							bool limit = DataSource.LimitRowCount;
							try
							{
								DataSource.LimitRowCount = false;
								// Do the evaluation
								DataSource.Run();
							}
							catch (Brareza.DataSource.Exceptions.DataSourceRunException ex)
							{
								throw new BrireRenInvalidCollectionQueryException("Data Source failed to run.", ex);
							}
							finally
							{
								DataSource.LimitRowCount = limit;
							}

							// The membership timestamp comes from the data source's own run time.
							collMembershipUpdateTime = DataSource.LastRunDateTime;
						}	// if ( DataSource.CanRun == true )
						else
						{
							throw new BrireRenInvalidCollectionQueryException("Membership update aborted. DataSource.CanRun() failed.", null);
						}
					}	// if ( DataSource != null ) 
					else
					{
						// With no data source, the membership is emptied and stamped with the
						// database's current time.
						collMembershipUpdateTime = Brareza.NS.DataAccessLayer.DataAccessLayer<NSResourceCollectionDAL>.Instance.spGetCurrentDateTime();
					}
					FullUpdatePostDataSrcProcessing(collMembershipUpdateTime, true);
				}
				finally 
				{
					// Clearing cached results must not hide the real exception, so any error here
					// is ignored.
					try	{ if(DataSource != null) DataSource.Clear(); } 
					catch { }
				}

				return collMembershipUpdateTime;
			}
		}	// FullUpdateMembership ()

		/// <summary>
		/// Replaces the stored membership with column 0 of the data source results and returns the
		/// distinct GUIDs. With saveToDB false, nothing is deleted or inserted, but
		/// UpdateDataSourceResults is still called and the transaction is still committed.
		/// </summary>
		Set<Guid> FullUpdatePostDataSrcProcessing (DateTime collMembershipUpdateTime, bool saveToDB)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("DataSourceBasedCollection", "FullUpdatePostDataSrcProcessing"))
			{
				if ( profiler != null )
				{
					CodeProfiler.AttachFunctionParameter(profiler, "collMembershipUpdateTime", collMembershipUpdateTime);
					CodeProfiler.AttachFunctionParameter(profiler, "saveToDB", saveToDB);
				}

				// Delete and insert share this transaction. If the insert fails, the rollback
				// keeps the old membership in place.
				using(DatabaseContext context = DatabaseContext.GetContext(true))
				{
					try
					{
						// clean old membership
						if(saveToDB == true)
							DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionMembershipDelete(Guid);

						Set<Guid> dsResults = new Set<Guid>();
						DataTable dtDsResults;
						if ( DataSource != null && DataSource.HasResults )
						{
							dtDsResults = DataSource.Results.Tables[0];
							// Extra columns only log a warning; column 0 is always the one used.
							if ( !( dtDsResults.Columns.Count == 1 ) )
							{
								EventLog.ReportWarning(
									string.Format(
									"Invalid collection definition query found. Incorrect number of columns returned from the query. 1 GUID column is expected, but {0} is found. Collection membership update will ignore the other columns and continue with the operation."
									, dtDsResults.Columns.Count));
							}
					
							// handle invalid input
							foreach (DataRow dr in dtDsResults.Rows)
							{
								// A non-GUID value in column 0, DBNull included, aborts the update
								// and rolls back. Duplicate GUIDs collapse in the set.
								try
								{
									// I believe that it is absolutely imperative that a cast be used here.
									dsResults.Add((Guid)dr[0]);
								}
								catch(InvalidCastException ex)
								{
									throw new BrireRenInvalidColumnInCollectionQueryException(
										string.Format("Invalid collection definition query found for collection '{0}'. The first column of the query result must be of type GUID", Guid)
										, ex);
								}
							}
						}
						if ( profiler != null )
							CodeProfiler.AttachFunctionParameter(profiler, "dsResults.Count", dsResults.Count);

						UpdateDataSourceResults(dsResults);
						if(saveToDB == true)
						{
							// insert new membership
							StringBuilder resourceList = new StringBuilder();
							// Builds a comma-separated list of "B"-format GUIDs with no trailing
							// comma. Two members give "{...},{...}", and empty results give an
							// empty string.
							int count = 0;
							foreach (Guid resourceGuid in dsResults)
							{
								resourceList.Append(resourceGuid.ToString("B"));
								if(count != (dsResults.Count-1))
								{
									resourceList.Append(",");
								}
								count++;
							}

							// Here count equals dsResults.Count.
							EventLog.ReportInfo(string.Format("Updating collection membership for collection '{0}' with {1} members.", Guid, count));
							try
							{
								DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionMembershipInsert(
									Guid
									, resourceList.ToString()
									, collMembershipUpdateTime );
							}
							catch (Exception ex)
							{
								// Insert failures are reported as an invalid query, so
								// UpdateMembershipCore rethrows them unwrapped.
								throw new BrireRenInvalidCollectionQueryException (
									string.Format (
									"Error saving collection membership via the stored proc 'spCollectionMembershipInsert' with argument Guid='{0}', collMembershipUpdateTime='{1}'."
									, Guid
									, collMembershipUpdateTime)
									, ex );
							}
						} // if(saveToDB == true)

						context.Commit();

						return dsResults;
					}
					catch(Exception)
					{
						// Any failure rolls back the delete as well, then rethrows.
						context.Rollback();
						throw;
					}
				} // using(DatabaseContext context)
			} // using (CodeProfiler profiler ...
		} // FullUpdatePostDataSrcProcessing ()

		/// <summary>
		/// Update the resource membership for this DataSource based collection after 
		/// trying to run the query contains in DataSource.
		/// This is the delta membership update, only the delta from last update are 
		/// updated in this operation.
		/// <remarks>
		/// Normally, this should be implemented before full colleciton because delta update 
		/// is light weight 
		/// </remarks>
		/// </summary>
		/// <returns></returns>
		protected virtual DateTime DeltaUpdateMembership()
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("DataSourceBasedCollection", "DeltaUpdateMembership"))
			{
				// A delta pass needs an existing membership, so a collection that was never
				// updated is always fully rebuilt.
				if (NeverBeenUpdated == true)
				{
					// if this is the first time, call Full Update
					return FullUpdateMembership();
				}

				DateTime collMembershipUpdateTime;

				// Execute query and add resources matching query
				string deltaUpdateSQL = string.Empty;

				// With no data source, only the truncate and time-select batch runs, so the temp
				// table ends up empty.
				if ( DataSource != null )
				{
					string scopingField = string.Empty;

					try 
					{
						// get the db schema in order to know if we can do the delta update 
						// In order to utilize temp table, we need to know the column name of the query to 
						// create the temp table, so please note below 
						if ( DataSource is ResourceDataSource )
						{
							ResourceDataSource resourceDataSource = DataSource as ResourceDataSource;
							resourceDataSource.SourceResourceQuery.TestMode = false;

							// Without a scoping field there is no column for the wrapper to
							// select. The catch below logs this and runs a full update instead.
							if( resourceDataSource.SourceResourceQuery.ScopingFields.Count < 1 )
							{
								throw new DataSourceSchemaException(
									string.Format(
									"Failed to perform a delta collection membership update for the resource collection '{0}'. At least one scoping field must be selected."
									, Guid));
							}

							if( resourceDataSource.SourceResourceQuery.ScopingFields.Count > 1 )
							{
								EventLog.ReportWarning(
									string.Format(
									"Invalid collection definition query found for the resource collection '{0}'. Incorrect number of columns returned from the query. 1 GUID column is expected, but {1} is found. Delta collection membership update will ignore the other columns and continue with the operation."
									, Guid, resourceDataSource.SourceResourceQuery.ScopingFields.Count));
							}

							// The alias is preferred because it is the name the column carries in
							// the query output, which the wrapper SELECT refers to.
							if(!string.IsNullOrEmpty(resourceDataSource.SourceResourceQuery.ScopingFields[0].Alias))
							{
								scopingField = resourceDataSource.SourceResourceQuery.ScopingFields[0].Alias;
							}
							else
							{
								scopingField = resourceDataSource.SourceResourceQuery.ScopingFields[0].ColumnName;
							}
							deltaUpdateSQL = resourceDataSource.SourceResourceQuery.ToSqlString();
						}
						else if ( DataSource is RawSqlDataSource )
						{
							RawSqlDataSource rawSQLDataSource = DataSource as RawSqlDataSource;
							using(DatabaseContext scopeContext = DatabaseContext.GetContext()) // scopeContext
							{
								// Query the resource schema and get the table/column for the filter 
								SqlCommand cmd = (SqlCommand)scopeContext.CreateCommand(rawSQLDataSource.ResolvedQuery);

								// SchemaOnly returns column metadata without running the query.
								// Only the first column name is read, to serve as the scoping
								// field in the wrapper SELECT.
								using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SchemaOnly))
								{
									string colName = reader.GetName(0);

									if ( colName != null )
									{
										scopingField = colName;
									}
									else
									{
										throw new DataSourceSchemaException("Error in retrieving the raw SQL's first column name.");
									}
								}
							}	// using(DatabaseContext scopeContext = 
				
							deltaUpdateSQL = rawSQLDataSource.ResolvedQuery;
						}	// if ( DataSource is RawSqlDataSource)
						else
						{
							// Unable to do the delta update, probably the DataSource doesn't support it
							// try full update
							EventLog.ReportProfile(
								string.Format (
								"Unable to run delta collection membership update for the collection '{0}'. Non-supported data source type found. Run full update instead."
								, Guid));

							return FullUpdateMembership();
						}
					}
					catch (Exception ex)
					{
						// Any failure while building the SQL, including the schema exceptions
						// above, downgrades to a full update rather than failing the membership
						// update.
						EventLog.ReportException(
							EventLog.SEVERITY_WARNING
							, string.Format (
							"Unexpected exception has occurred during the construction of the SQL for delta collection update for '{0}'. Full update is run instead."
							, Guid)
							, ex );

						return FullUpdateMembership();
					}
		
					// smart paste in the generated query

					// first strip off all comments, which could cause problems
					deltaUpdateSQL = StringUtils.StripSqlComments( deltaUpdateSQL );

					int iStart = deltaUpdateSQL.IndexOf("SELECT", StringComparison.InvariantCultureIgnoreCase);

					if ( iStart >= 0 )
					{
						// The query is split at its first SELECT. Anything before it, such as
						// declarations or a WITH clause, stays ahead of the INSERT, and only the
						// SELECT part is wrapped as the derived table dsQuery. For "DECLARE @x int
						// SELECT Guid FROM vResource", the DECLARE stays on top and "SELECT Guid
						// FROM vResource" becomes the body of dsQuery.
						deltaUpdateSQL = string.Format(@"
                        {1}
                        INSERT INTO #CurrentCollectionEval
                        SELECT {0} FROM ({2}) dsQuery"
						, scopingField
						, deltaUpdateSQL.Substring(0, iStart)
						, deltaUpdateSQL.Substring(iStart));
					}
					else
					{
						deltaUpdateSQL = string.Format(@"
                        INSERT INTO #CurrentCollectionEval
                        SELECT {0} FROM ({1}) dsQuery"
						, scopingField, deltaUpdateSQL);
					}
				}	// if ( DataSource != null )

				// The batch truncates the temp table before filling it and returns the server time
				// captured at its start. The returned value is therefore the moment evaluation
				// began, not when the insert finished. The temp table #CurrentCollectionEval must
				// already exist on this connection.
				deltaUpdateSQL = string.Format(@"
                    DECLARE @now datetime
                    SET nocount on 
                    SET @now = GetDate() 
                    TRUNCATE TABLE #CurrentCollectionEval
                    {0}
                    SET nocount off SELECT @now"
				, deltaUpdateSQL);

				// This runs after the wrapper is built, so view names inside the user's query are
				// redirected to temp tables of the same name with a '#' prefix.
				SubstituteDBTables(ref deltaUpdateSQL);

				using (DatabaseContext instanceContext = DatabaseContext.GetContext()) // instanceContext
				{
					// This only logs a warning; the delta batch still runs inside the caller's
					// transaction.
					if ( instanceContext.InTransaction == true )
					{
						StackTrace stackTrace = new StackTrace(true);
						EventLog.ReportWarning( 
							string.Format( 
							"Resource collection update should not be in transaction. Resource collection: '{0}' ({1}). Stack trace: {2}"
							, Name, Guid, stackTrace.ToString()));
					}
					SqlCommand cmd = (SqlCommand)instanceContext.CreateCommand(string.Empty);
					
					cmd.CommandText = deltaUpdateSQL;

					try
					{
						// ExecuteScalar returns the @now selected at the end of the batch. A null
						// or non-datetime result fails the cast and falls back to a full update.
						collMembershipUpdateTime = (DateTime)cmd.ExecuteScalar();

						// notify the delta update schedule analyzer that a new collection 
						// update has been occurred, so that it can rebalance the timing
						DataAccessLayer<DeltaCollectionUpdateScheduleDAL>.Instance.spDeltaUpdateCollection(Guid);
					}
					catch(Exception ex)
					{
						// Execution failures also fall back to a full update. Errors from that
						// full update propagate to the caller.
						EventLog.ReportException(
							EventLog.SEVERITY_WARNING
							, string.Format (
							"Unexpected exception has occurred during the execution of the SQL for delta collection update for '{0}'. Full update is run instead."
							, Guid)
							, ex );

						return FullUpdateMembership();
					}
				} // using (DatabaseContext instanceContext = ...
						
				return collMembershipUpdateTime;
			} // using (CodeProfiler profiler = ...
		}		// DeltaUpdateMembership

		/// <summary>
		/// Rewrites references to the listed views so the delta batch reads from temp tables named
		/// '#' plus the view name. Both the bracketed and the bare form are replaced, ignoring
		/// case.
		/// </summary>
		private static void SubstituteDBTables(ref string deltaUpdateSQL)
		{
			// List of the views that should use temp tables. 
			List<string> substitutionTables = GetSubstitutionViews();
			foreach (string viewName in substitutionTables)
			{
				// Match both [vResource] and vResource
				string regx = string.Format(@"\[{0}\]|{0}\b+", viewName);
				if(Regex.IsMatch(deltaUpdateSQL, regx, RegexOptions.IgnoreCase))
				{
					deltaUpdateSQL = Regex.Replace(deltaUpdateSQL, regx, "#" + viewName, RegexOptions.IgnoreCase);
				}
			}
		}

		/// <summary>
		/// Each view in this list is referenced as a '#' temp table of the same name in the delta
		/// batch.
		/// </summary>
		private static List<string> GetSubstitutionViews()
		{
			// We're no longer maintaining a list of these backup tables in the database.
			return new List<string>
			{
				"vResource"
				,"vComputer"
				,"vComputerResource"
				,"vRM_Resource"
				,"vRM_Resource_Item"
				,"vRM_Computer"
				,"vRM_Computer_Item"
				,"vRM_User"
				,"vRM_User_Item"
			};
		}

		/// <summary>
		/// Update before DataSource based Collection performs the real membership update.
		/// Currently used by UserCollection, when it updates the user profile and try to 
		/// evaluate the collection query.
		/// </summary>
		/// <param name="updateMessage"></param>
		protected virtual void UpdateMembershipCore_PreRun(ICollectionUpdateMessage updateMessage)
		{
			// Overrides get this null check only if they call the base method.
			if ( updateMessage == null )
				throw new ArgumentNullException("updateMessage");
		}

		/// <summary>
		/// Update after DataSource based Collection performs the real membership update.
		/// Currently not used in NS.
		/// </summary>
		/// <param name="updateMessage"></param>
		protected virtual void UpdateMembershipCore_PostRun(ICollectionUpdateMessage updateMessage)
		{
			if ( updateMessage == null )
				throw new ArgumentNullException("updateMessage");
		}

		/// <summary>
		/// Update additional information in inheritant implementations
		/// </summary>
		/// <param name="dsResults"></param>
		protected virtual void UpdateDataSourceResults(Set<Guid> dsResults)
		{
		}

		#endregion

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);

			if (itemNode == null)
				throw new ArgumentNullException("itemNode");
			XmlNode dataSrcNode = itemNode.SelectSingleNode("dataSource");
			if (dataSrcNode != null)
			{
				// Update Data Source
				XmlAttribute xmlTypeGuidAttrib = dataSrcNode.Attributes["typeGuid"];
				if (xmlTypeGuidAttrib == null)
				{
					// Warning: Data Source is not defined for this query
					throw new BrireRenInvalidXmlSchemaException(string.Format(
						"Error in importing the collection '{0}'. The attribute 'typeGuid' is missing from the 'dataSource' tag.", Guid));
				}
				// A malformed GUID throws FormatException here, not a schema exception.
				Guid typeGuid = new Guid(xmlTypeGuidAttrib.Value);
				try
				{
					// An unknown type GUID raises ArgumentException in CreateDataSource, which is
					// reported as a schema error.
					DataSource = (Brareza.Reporting.DataSource.DataSource)CreateDataSource(typeGuid);
				}
				catch (ArgumentException ex)
				{
					throw new BrireRenInvalidXmlSchemaException("Unexpected data source implementation: " + itemNode.LocalName, ex);
				}
				// The configuration element is passed as found and may be absent.
				DataSource.FromXml(dataSrcNode.SelectSingleNode("configuration"));
			}							
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);

			if (xmlBuilder == null)
				throw new ArgumentNullException("xmlBuilder");

			if (DataSource != null)
			{
				// typeGuid lets OnFromXml recreate the same data source type. Only the two
				// supported types are written; any other type throws.
				xmlBuilder.WriteStartElement ("dataSource");
				if ( DataSource is ResourceDataSource)
				{
					// Write type guid info
					xmlBuilder.WriteAttributeString ("typeGuid", RESOURCE_DATA_SOURCE_CLASS_GUID.ToString());
				}
				else if(DataSource is RawSqlDataSource)
				{
					// Write type guid info
					xmlBuilder.WriteAttributeString ("typeGuid", RAW_SQL_DATA_SOURCE_CLASS_GUID.ToString());
				}
				else
				{
					// Data Source has an unsupported type
					throw new BrireRenException (
						string.Format ("Invalid DataSource type found: '{0}'", DataSource));
				}
				DataSource.ToXml(xmlBuilder, "configuration");
				xmlBuilder.WriteEndElement ();
			}
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			return "/Brareza/images7/icn20Collections.gif";
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			if (args.Contains ("edit"))
			{
				return @"/Brareza/NS/Admin/Collections/NSResourceCollection.aspx?Guid=" + Escaping.Escape(Guid.ToString()) + @"&Edit=true";
			}
			else
			{
				return @"/Brareza/NS/Admin/Collections/NSResourceCollection.aspx?Guid=" + Escaping.Escape(Guid.ToString());
			}
		}

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu ctxMenu)
		{
			BrarezaResourceManager brarezaResourceManager = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

			// The edit item is enabled only when the item can be modified and its hierarchy does
			// not manage it.
			bool editEnabled = CanModify() && !ItemHelper.IsHierarchyManaged (Guid);

			Guid editCxtMenu = new Guid("{DA98471B-919C-4d48-9E6D-0889F60860D1}");
			IContextMenuBase contextMenuItem1 = ContextMenuItem.CreateSeparator(editCxtMenu,true);


			// The separator is placed relative to the rename item, and the edit item is then
			// placed relative to the separator.
			ctxMenu.Insert(Item.ItemRenameContextMenuGuid, contextMenuItem1, true);

			Hashtable editArgs = new Hashtable();
			// The presence of the "edit" key makes OnGetBaseUrl return the edit URL.
			editArgs.Add("edit", true);

			ctxMenu.Insert(editCxtMenu, new ContextMenuItem(
				ResourceCollectionEditCollectionContextMenuGuid
				, brarezaResourceManager.GetString("EditCollectionMenuItem")
				, AppendArgsToUrl(
				string.Format(OnGetBaseUrl(editArgs), Escaping.Escape(Guid.ToString()))
				, args)
				, ContextMenuItemTarget.Link
				, editEnabled )
				, true
				);
		}

		public override bool SupportsDownLevelBrowser()
		{
			return true;
		}

		public override Guid OnMenuCallback(string arg)
		{
			return base.OnMenuCallback(arg);
		}

		/// <summary>
		/// Maps a type GUID to a new data source linked back to this collection. Any other GUID
		/// throws ArgumentException.
		/// </summary>
		public IDataSource CreateDataSource(Guid dataSourceClass)
		{
			IDataSource retDataSrc;
			if (dataSourceClass == RESOURCE_DATA_SOURCE_CLASS_GUID)
			{
				retDataSrc = new ResourceDataSource();
				retDataSrc.ManagementItem = this;
			}
			else if (dataSourceClass == RAW_SQL_DATA_SOURCE_CLASS_GUID)
			{
				retDataSrc = new RawSqlDataSource();
				retDataSrc.ManagementItem = this;
			}
			else
			{
				throw new ArgumentException("Invalid data source class found. Resource collection only support the following data source GUIDs: NSDataSrcBasedResourceCollection.RESOURCE_DATA_SOURCE_CLASS_GUID " +
					"and NSDataSrcBasedResourceCollection.RAW_SQL_DATA_SOURCE_CLASS_GUID.");
			}

			return retDataSrc;
		}

		/// <summary>
		/// A snapshot collection of this data source item
		/// </summary>
		public IDataSnapshotCollection DataSnapshots
		{
			// A new wrapper is created on every access.
			get { return new DataSnapshotCollection(this); }
		}
		/// <summary>
		/// Data Source
		/// </summary>
		IDataSource IDataSourceManagementItem.DataSource
		{
			get { return m_dataSrc; }
		}

		/// <summary>
		/// Data Source
		/// </summary>
		Brareza.Reporting.DataSource.DataSource m_dataSrc;
		public Brareza.Reporting.DataSource.DataSource DataSource
		{
			get { return m_dataSrc; }
			set { m_dataSrc = value; }
		}


		/// <summary>
		/// Purge the given snapshot data
		/// </summary>
		/// <param name="snapshot"></param>
		public void PurgeSnapshot(IDataSnapshot snapshot, bool GlobalOnly, DateTime fromDate, DateTime toDate)
		{
			// Nothing to do for membership
		}
		public void PurgeSnapshots(bool GlobalOnly, System.DateTime fromDate, System.DateTime toDate)
		{
			// Nothing to do for membership
		}
	}

}
