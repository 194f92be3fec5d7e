/*
 * Finds resources of one resource type that share the same values in the columns of a resource
 * type key, and merges each duplicate into a chosen primary resource.
 * ExecuteDuplicateResourceMerge builds one SQL batch that collects duplicates into a temp table
 * and picks the newest resource of each group as primary. The batch returns secondary/primary
 * pairs ordered by primary, and each pair is then merged, logged as an event and reported as
 * progress. The rule's settings (type, key, values to ignore and collections to exclude)
 * round-trip through OnToXml and OnFromXml. OnSchedule and ExecuteTask both run the merge through
 * ExecuteSchedule using those stored settings.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems;
using Brareza.NS.ItemTaskManagement;
using Brareza.Reporting;
using Brareza.Common;
using Brareza.Resource;
using Brareza.Profiling.CodeProfiling;


namespace Brareza.AssetContractCommon
{
	[Serializable]
	[Guid("73EB631A-6DDF-4cfa-8DD1-C7F95293678B")]
	public class ResourceMergeRuleItem : ManagementItem, IItemPresentation, IItemScheduling, IItemTask
	{
		private Guid m_resourceType = System.Guid.Empty;
        private Guid m_resourceTypeKey = System.Guid.Empty;
		protected ResourceMergeRuleItemStrings resMgr = new ResourceMergeRuleItemStrings();
		/// <summary>
		/// Key column values that are never treated as duplicates; entries are kept unique when
		/// loaded from XML.
		/// </summary>
		private System.Collections.Specialized.StringCollection m_FilterStringsCollection = new System.Collections.Specialized.StringCollection();
		/// <summary>
		/// GUIDs used as collection GUIDs in the merge query; members of these collections are left
		/// out of merging.
		/// </summary>
		private Brareza.Common.GuidCollection m_resourcesToExclude = new Brareza.Common.GuidCollection();

		public ResourceMergeRuleItem()
		{
			SharedScheduleGuid = new Guid("449b48ff-cad6-4b08-82db-4e0e8d3d7706");
		}

		public Guid ResourceType
		{
			get
			{
				return m_resourceType;
			}

			set
			{
				m_resourceType = value;
			}
		}

        public Guid ResourceTypeKey
        {
            get
            {
                return m_resourceTypeKey;
            }

            set
            {
                m_resourceTypeKey = value;
            }
        }


		public System.Collections.Specialized.StringCollection FilterStringsCollection
		{
			get
			{
				return m_FilterStringsCollection;
			}
		}
		public Brareza.Common.GuidCollection ResourcesToExclude
		{
			get
			{
				return m_resourcesToExclude;
			}
		}
		/// <summary>
		/// Returns an extra SQL condition only for the computer resource type, limiting it to
		/// resources listed in Inv_BrireRen_AC_Identification; any other type gets an empty string.
		/// In mergeSql this condition is used to prefer such a resource as the primary.
		/// </summary>
		private static string GetPrimaryResourceCondition(Guid resourceType)
		{
			string primaryGuidCondition = string.Empty;
			// if the ResourceType is computer then SUP_PrimaryResourceCondition string will be
			// specified by Software Portal Merge Utility
			// SELECT _ResourceGuid FROM Inv_BrireRen_AC_Identification filters resources as to include only COMPUTER type
			if (resourceType == AssetConstants.constComputerTypeGuid)
			{
				primaryGuidCondition = " and _ResourceGuid IN ( select _ResourceGuid from Inv_BrireRen_AC_Identification ) ";
			}

			return primaryGuidCondition;
		}

		/// <summary>
		/// Doubles every single quote so each value can sit inside a quoted SQL literal; for
		/// example, a'b becomes a''b.
		/// </summary>
		private static StringCollection EscapeSQLStrings(StringCollection sqlStrings)
		{
			StringCollection escapedStrings = new StringCollection();
			foreach (string s in sqlStrings)
			{
				escapedStrings.Add(s.Replace("'", "''"));
			}
			return escapedStrings;
		}

		/// <summary>
		/// Returns the count of successful merges plus the count of distinct primaries those merges
		/// went into. Failed pairs are counted and reported but do not stop the run.
		/// </summary>
		public int ExecuteDuplicateResourceMerge(Guid resourceType, Guid resourceTypeKey, StringCollection valuesToIgnore
            ,GuidCollection collectionsToExclude)
		{
			int mergeCount = 0;
			int mergeFailCount = 0;
			int retrievedDups = 0;
			int uniqueDupsMerged = 0;
		    // Progress messages use the locale configured for this item task, falling back to the
		    // current culture when none is set.
		    CultureInfo uiCulture = ItemTaskLocalizationHelper.GetItemTaskUICulture(this.Guid.ToString(), "Locale");
		    if (null == uiCulture)
		    {
		        uiCulture = CultureInfo.CurrentCulture;
		    }

			using (CodeProfiler codeProfiler = CodeProfiler.StartProfiling("ExecuteDuplicateResourceMerge"))
			{

				//Get resource data class name from resource type guid
				//Do the dynamic merge here.
				//get the column names
                ResourceTypeKey key = Item.GetItem(resourceTypeKey) as ResourceTypeKey;
                   
                string dataClassTableName;
                // The key supplies both the data class whose table holds the compared values and
                // the names of the compared columns. The item-table proxy data class is read from
                // the vItemProxyDataClass view instead of a data class table.
                if (key.DataClassGuid == Brareza.Resource.ResourceTypeKey.ItemTableDataClassProxyGuid)
                {
                    dataClassTableName = "vItemProxyDataClass";
                }
                else
                {
                    dataClassTableName = ResourceDataClass.GetDataClassTableName(key.DataClassGuid);
                }

                // Each CreateExpression call formats every key column with the pattern and joins
                // the results with the separator. For columns Name and Serial, the first call
                // gives "[Name],[Serial]" and the second "t.[Name],t.[Serial]". The null check
                // drops values that are null or contain only spaces.
                string sqlColumns = GeneralUtilities.CreateExpression("[{0}]", ",", key.ColumnNames);
                string sqlColumnsWithDot = GeneralUtilities.CreateExpression("t.[{0}]", ",", key.ColumnNames);
                string sqlColumnsNullCheck = GeneralUtilities.CreateExpression("and ([{0}] is not null) and (ltrim(rtrim([{0}])) <> '')", " ", key.ColumnNames);
				//" and (ltrim(rtrim([ColumnName1])) <> '') and (ltrim(rtrim([ColumnName2])) <> '')"


				string sqlColumnsMatchForIdenty = GeneralUtilities.CreateExpression("lri.[{0}] = rri.[{0}]", " and ", key.ColumnNames);
				//"lri.[ColumnName1] = rri.[ColumnName1] and lri.[ColumnName2] = rri.[ColumnName2]

                string sqlColumnsMatchForIdenty2 = GeneralUtilities.CreateExpression("t.[{0}] = o.[{0}]", " and ", key.ColumnNames);
                //"t.[ColumnName1] = o.[ColumnName1] and t.[ColumnName2] = o.[ColumnName2]"

                string collectionExcludesResources = GeneralUtilities.CreateExpression("'{0}'", ",", collectionsToExclude);
                // With no collections the condition is empty. For collections A and B, it excludes
                // resources that appear in CollectionMembership for 'A','B'.
                collectionExcludesResources = collectionExcludesResources.Length > 0 ? string.Format(" and _ResourceGuid NOT IN (Select ResourceGuid from CollectionMembership where CollectionGuid IN ({0}))", collectionExcludesResources) : string.Empty;

				StringCollection valuesToIgnoreEscaped = EscapeSQLStrings(valuesToIgnore);  
				string sqlValuesToIgnore = GeneralUtilities.CreateExpression("'{0}'", ",", valuesToIgnoreEscaped);
				// Each key column gets its own NOT IN list of the same escaped values. With no
				// values to ignore, no condition is added.
				string sqlColumnsValuesToIgnore = (sqlValuesToIgnore.Length > 0) ? GeneralUtilities.CreateExpression("and ([{0}] not in(" + sqlValuesToIgnore + "))", " ", key.ColumnNames) : string.Empty;
				//"and ([ColumnName1] not in('user', 'admin')) and ([ColumnName2] not in('user', 'admin'))"

				string sqlPrimaryresourceCondition = GetPrimaryResourceCondition(resourceType);
				string tempTableName = "#tmpResourcesToMerge";
				// The batch first drops any leftover temp table. It then groups the data class
				// table by the key columns to find value combinations held by at least two rows,
				// ignoring blank and ignored values. It joins back to list every resource holding
				// those values and keeps those whose base resource type is the requested one and
				// that are not in excluded collections. Each kept row stores the GUID, key values,
				// own resource type and creation date.
				string strSqlStatustoMerge = string.Format(@"
				--clear out any existing state
				if (object_id('tempdb.dbo.{0}') is not null)
				drop table {0}


				--Get the Resource Guids for the obtained duplicates
				--that are of the requested type
				--excluding those in specified collection membership
				select _ResourceGuid, {1}, vrh.ResourceTypeGuid, i.CreatedDate
				into {0}
				from {2} t
				join vItem i on i.Guid = t._ResourceGuid
				join
				(
				--Give me the duplicates for this column(s)
				--filtering out values to ignore
				select {3}        
				from {2}        
				where (1=1) --done for condition appending
				{5}
				{6}
				group by {3}        
				having (count(*) >= 2)
				) o
				on ({7})
				join vResourceHierarchy vrh
				on (_ResourceGuid = vrh.Guid)
				where BaseResourceTypeGuid = '{4}'
				{9}

				--example #tmpResourcesToMerge
				--guid, 'Monito1',	Monitor
				--guid, 'Monito1',	Monitor
				--guid, 'Comp2',	Computer
				--guid, 'Comp2',	Computer					
				", tempTableName, sqlColumnsWithDot, dataClassTableName, sqlColumns, resourceType.ToString(), sqlColumnsNullCheck, sqlColumnsValuesToIgnore, sqlColumnsMatchForIdenty2, sqlPrimaryresourceCondition, collectionExcludesResources);

				// For each distinct combination of key values and resource type, the primary is
				// the newest resource by CreatedDate that meets the primary-resource condition, or
				// the newest overall if none does. Every other resource in that group becomes
				// GuidLHS, paired with the primary as GuidRHS. For example, three monitors sharing
				// a name, created on days 1, 2 and 3, give two pairs that both point at the day-3
				// one. Ordering by GuidRHS keeps pairs with the same primary together, which the
				// counting below needs.
				string mergeSql = string.Format(@"			
				--Create temp table
				{0}

				select distinct [GuidLHS] = lri._ResourceGuid, [GuidRHS] = rri._ResourceGuid
				-- secondary resource(s) --
				from {1} lri
				join
				-- primary resource(s) --
				(						
					select {2}, ResourceTypeGuid, isnull(	 ( select top 1 _ResourceGuid from {1} t where t.[ResourceTypeGuid] = o.[ResourceTypeGuid] and {3} {4} order by t.CreatedDate desc )
															,( select top 1 _ResourceGuid from {1} t where t.[ResourceTypeGuid] = o.[ResourceTypeGuid] and {3} order by t.CreatedDate desc)
														) as _ResourceGuid
					from (
						select distinct {2}, ResourceTypeGuid
						from {1}							
						) as o
				) rri on (lri._ResourceGuid <> rri._ResourceGuid and lri.ResourceTypeGuid = rri.ResourceTypeGuid and {5})
				order by [GuidRHS]

				-- clean up --
				drop table {1}
				", strSqlStatustoMerge, tempTableName, sqlColumns, sqlColumnsMatchForIdenty2, sqlPrimaryresourceCondition, sqlColumnsMatchForIdenty);

				//Instantiate DataTable to read merge pairs into.
				using (DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					DataTable dtGuids = new DataTable();

				
					SqlDataAdapter dataAdapter = dbContext.CreateDataAdapter(mergeSql) as SqlDataAdapter;
					dataAdapter.Fill(dtGuids);

					// lastGuidRHS changes only after a successful merge, so uniqueDupsMerged
					// counts each change of primary among successes. Pairs (A to P), (B to P) and
					// (C to Q), all succeeding, leave it at 2.
					Guid currentGuidRHS = Guid.Empty;
					Guid lastGuidRHS = Guid.Empty;

					retrievedDups = dtGuids.Rows.Count;
					foreach (DataRow dtRow in dtGuids.Rows)
					{
						Guid LhsGuid = (Guid)dtRow[0];
						Guid RhsGuid = (Guid)dtRow[1];

						currentGuidRHS = RhsGuid;
						// merge pair of resources  
						try
						{
							EventLog.ReportInfo(string.Format("Merging from Resource {{{0}}} to Resource {{{1}}}.", LhsGuid, RhsGuid));  
                            // The secondary's name is read before ResourceMerge so it can be
                            // recorded in the merge event.
                            IItem lhsItem = Item.GetItem(LhsGuid);

                            ResourceMergeHelper.ResourceMerge(LhsGuid, RhsGuid);

                            // In the event, the primary is the merged resource and the secondary
                            // is the deprecated one, tagged with this rule's GUID.
                            LogMerge(RhsGuid, LhsGuid, lhsItem.Name, Guid);
							mergeCount++;

							if (currentGuidRHS != lastGuidRHS)
							{
								uniqueDupsMerged++;
							}
							lastGuidRHS = currentGuidRHS;
						}
						catch(Exception e)
						{
							// A failing pair is logged and counted, and the loop carries on with
							// the next pair.
							EventLog.ReportException(string.Format("Error executing Merge between {0} and {1}",LhsGuid, RhsGuid), e);
							mergeFailCount++;
						}

						// Progress
						Decimal percentage = Decimal.Divide((mergeCount + mergeFailCount), retrievedDups);
						if (mergeFailCount > 0)
						{
							int mergesCompleted = mergeCount + mergeFailCount;
                            ProgressContext.ReportProgress(string.Format(resMgr.GetString("status_message_with_errors", uiCulture), mergesCompleted, retrievedDups, mergeFailCount), (int)(percentage * 100));
						}
						else
						{
                            ProgressContext.ReportProgress(string.Format(resMgr.GetString("status_message_successful", uiCulture), mergeCount, retrievedDups), (int)(percentage * 100));
						}
					}
				}
			}

            // With no pairs found, a no-items message is reported at 100. Otherwise the count
            // shown is the same total returned below; for example, 3 merges into 2 primaries
            // report 5.
            if (retrievedDups == 0)
            {
                ProgressContext.ReportProgress(resMgr.GetString("status_completion_no_items_to_merge", uiCulture), 100);
            }
            else
            {
                //final progress
                if (mergeFailCount == 1)
                {
                    ProgressContext.ReportProgress(string.Format(resMgr.GetString("status_completion_with_single_error", uiCulture), (mergeCount + uniqueDupsMerged)), 100);
                }
                else
                {
                    ProgressContext.ReportProgress(string.Format(resMgr.GetString("status_completion_with_plural_errors", uiCulture), (mergeCount + uniqueDupsMerged), mergeFailCount), 100);
                }
            }
			// For example, two secondaries merged into one primary return 3.
			return (mergeCount + uniqueDupsMerged);
		}

		/// <summary>
		/// The GUIDs in the event row are written in braced "B" format.
		/// </summary>
		private static void LogMerge(Guid resourceGuid, Guid deprecatedGuid, string deprecatedName, Guid schedItemGuid)
		{
			DataClassRow row = new DataClassRow();

			row.AddColumn(new DataClassColumn("MergedResourceGuid", resourceGuid.ToString("B")));
			row.AddColumn(new DataClassColumn("DeprecatedResourceGuid", deprecatedGuid.ToString("B")));
			row.AddColumn(new DataClassColumn("DeprecatedResourceName", deprecatedName));
			row.AddColumn(new DataClassColumn("MergeItemGuid", schedItemGuid.ToString("B"))); 

			EventLog.ReportEvent(GeneralConstants.constAssetMergeEventGuid, row);
		}

		/// <summary>
		/// ExecuteSchedule already logs and rethrows, so exceptions are recorded in the event log
		/// but not passed back to the scheduler.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			try
			{
				ExecuteSchedule();
			}
			catch
			{
			}
		}

		/// <summary>
		/// For BC purposes, should be the same functionality as OnSchedule
		/// </summary>
		public int ExecuteSchedule()
		{
			int mergedResources = 0;
			try
			{
				mergedResources = ExecuteDuplicateResourceMerge(this.ResourceType, this.ResourceTypeKey, this.FilterStringsCollection, this.ResourcesToExclude);
				if (mergedResources > 0)
				{
					EventLog.ReportInfo(string.Format("Successfully merged {0} Resource(s).", mergedResources));
				}
			}
			catch (Exception e)
			{
				EventLog.ReportException("Error executing Schedule", e);
				throw;
			}
			return mergedResources;
		}

		public void Execute()
		{
			Hashtable arguments = new Hashtable();

			// Starts this item as a task with an empty argument table; ExecuteTask ignores its
			// arguments in any case.
			ItemTaskManager.Start(Guid, arguments);
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			string virtdir = "/Brareza/AssetContractCommon/";
            string file = "ResourceMergeRulePage.aspx";
			return virtdir + file;
		}

		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			return "/Brareza/Images/icn20Tasks.gif";
		}

		/// <summary>
		/// A missing resourceType or resourceTypeKey node leaves the current value, while text that
		/// is not a GUID makes the Guid constructor throw. Both lists are cleared before reading so
		/// a reload replaces them, and repeated entries are added once.
		/// </summary>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode xmlNode = itemNode.SelectSingleNode("resourceType");
			if (xmlNode != null)
			{
				m_resourceType = new Guid(xmlNode.InnerText);
			}
            xmlNode = itemNode.SelectSingleNode("resourceTypeKey");
            if (xmlNode != null)
            {
                m_resourceTypeKey = new Guid(xmlNode.InnerText);
            }
			// Filter strings, and a method of adding without duplicates
			FilterStringsCollection.Clear();
			XmlNodeList filterNodes = itemNode.SelectNodes("mergeFilterStringsSetting/filter");
			if (filterNodes != null)
			{
				foreach (XmlNode filterNode in filterNodes)
				{
					if (!FilterStringsCollection.Contains(filterNode.InnerText))
					{
						FilterStringsCollection.Add(filterNode.InnerText);
					}
				}
			}
			// collections to exclude
			ResourcesToExclude.Clear();
			filterNodes = itemNode.SelectNodes("resourcesToExclude/exclude");
			if (filterNodes != null)
			{
				foreach (XmlNode filterNode in filterNodes)
				{
					Guid resId = new Guid(filterNode.InnerText);
					if (!ResourcesToExclude.Contains(resId))
					{
						ResourcesToExclude.Add(resId);
					}
				}

			}

		}

		/// <summary>
		/// Writes the element names that OnFromXml reads. The two list wrappers are written even
		/// when empty.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("resourceType");
			xmlBuilder.WriteString(m_resourceType.ToString());
			xmlBuilder.WriteEndElement();

            xmlBuilder.WriteStartElement("resourceTypeKey");
            xmlBuilder.WriteString(m_resourceTypeKey.ToString());
            xmlBuilder.WriteEndElement();
			// save values to ignore
			xmlBuilder.WriteStartElement("mergeFilterStringsSetting");
			foreach (string filterString in FilterStringsCollection)
				xmlBuilder.WriteElementString("filter", filterString);
			xmlBuilder.WriteEndElement();

			// save collections to exclude
			xmlBuilder.WriteStartElement("resourcesToExclude");
			foreach (Guid collectionId in ResourcesToExclude)
				xmlBuilder.WriteElementString("exclude", collectionId.ToString());

			xmlBuilder.WriteEndElement();
		}


		#region IItemTask Members

		public object ExecuteTask(Hashtable taskArgs, ItemTaskState state)
		{
			return ExecuteSchedule();
		}

		/// <summary>
		/// The merge cannot be interrupted once started: Stop does nothing and IsStoppable reports
		/// false.
		/// </summary>
		public void Stop()
		{
		}

		public bool IsStoppable
		{
			get
			{
				return false;
			}
		}
		#endregion

		/// <summary>
		/// The typed accessors read the same resource keys that ExecuteDuplicateResourceMerge
		/// fetches with an explicit culture through GetString.
		/// </summary>
		[Guid("EEF3809C-2ABF-4841-9789-3CFBBD6F6764")]
		protected class ResourceMergeRuleItemStrings : BrarezaResourceManager
		{
			public string status_message_successful
			{
				get
				{
					return GetString("status_message_successful");
				}
			}
			public string no_records_processed
			{
				get
				{
					return GetString("no_records_processed");
				}
			}
			public string status_message_with_errors
			{
				get
				{
					return GetString("status_message_with_errors");
				}
			}

			public ResourceMergeRuleItemStrings() : base(typeof(ResourceMergeRuleItem)) {}
		}
	}

}
