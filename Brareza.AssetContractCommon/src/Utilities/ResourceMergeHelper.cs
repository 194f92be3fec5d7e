using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Utilities.DataAccessLayer;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.Exceptions;

namespace Brareza.AssetContractCommon.Utilities
{
    /// <summary>
    /// ResourceMergeHelper is used to merge 2 Resources
    /// </summary>
    [Guid("78209c54-7fe9-4ae6-8d3b-a053b8826529")]
    public sealed class ResourceMergeHelper
    {
        /// <summary>
        /// Holds the localized message strings for this helper, looked up by key through the base
        /// resource manager.
        /// </summary>
        [Guid("131abe82-21f2-443a-9bb3-ac78e3ae2023")]
        private class ResourceMergeHelperStrings : BrarezaResourceManager
        {
            public ResourceMergeHelperStrings()
                : base(typeof(ResourceMergeHelper))
            { }

            public string GETWRITEABLEITEMFAILED
            { get { return GetString("pageStringLocalization1.ls.getwriteableitemfailed"); } }
        }

        /// <summary>
        /// Created lazily on first use. The null check has no lock, so two threads can each build
        /// an instance, and the last one written is kept.
        /// </summary>
        private static ResourceMergeHelperStrings m_resMgr = null;
        private static ResourceMergeHelperStrings ResMgr
        {
            get
            {
                if (m_resMgr == null)
                    m_resMgr = new ResourceMergeHelperStrings();
                return m_resMgr;
            }
        }

        /// <summary>
        /// Uses the stored procedure path with no per-data-class options, so only the two guids are
        /// passed.
        /// </summary>
        public static void ResourceMerge(Guid fromGuid, Guid toGuid)
        {
            ResourceMerge(fromGuid, toGuid, null);
        }        

        public static void ResourceMerge(Guid lGuid, Guid rGuid, Hashtable dcOptionMaskHT)
        {
            // Merging a resource into itself only logs a warning and returns without an exception.
            // The overload that merges in code throws instead.
            if (lGuid == rGuid)
            {
                EventLog.ReportWarning(string.Format(@"The source '{0}' and target '{1}' are the same resource item, merge process terminated.", lGuid.ToString(), rGuid.ToString()));
                return;
            }
            ResourceItem lItem = Item.GetItem(lGuid) as ResourceItem;
            if (lItem == null)
                throw new InvalidResourceGuidException();
            ResourceItem rItem = Item.GetItem(rGuid) as ResourceItem;
            if (rItem == null)
                throw new InvalidResourceGuidException();
            // Both resources must have the same resource type before anything is sent to the
            // database.
            if (lItem.ResourceTypeGuid != rItem.ResourceTypeGuid)
                throw new InvalidResourceTypeGuidException();

            // parameters for stored procedure
            string classCollection = String.Empty;
            string infoToKeepCollection = String.Empty;
            // Each table entry adds one quoted guid to each list, in the same enumeration order,
            // so the nth class lines up with the nth keep value. Two entries give "'a', 'b'" and
            // "'x', 'y'".
            if (dcOptionMaskHT != null)
            {
                // format parameters for stored procedure
                // classCollection in the form: '01EBDE14-5B46-44dc-8662-2A3EC52B6049', '02EBDE14-5B46-44dc-8662-2A3EC52B6049'

                string sep = "";
                System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
                System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
                Guid iKeep;
                foreach (Guid dcGuid in dcOptionMaskHT.Keys)
                {
                    // The value must be a boxed Guid, or this cast throws InvalidCastException.
                    iKeep = (Guid)dcOptionMaskHT[dcGuid];
                    sb1.Append(sep);
                    sb1.AppendFormat("'{0}'", dcGuid.ToString());
                    sb2.Append(sep);
                    sb2.AppendFormat("'{0}'", iKeep.ToString());
                    sep = ", ";
                }
                classCollection = sb1.ToString();
                infoToKeepCollection = sb2.ToString();
            }

            using (ResourceDatabaseContext cntx = ResourceDatabaseContext.GetContext())
            {
                SqlCommand cmd = (SqlCommand)cntx.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "sppResourceMerge2";

                cmd.Parameters.AddWithValue("@FromGuid", SqlDbType.UniqueIdentifier);
                cmd.Parameters["@FromGuid"].Value = lGuid;
                cmd.Parameters.AddWithValue("@ToGuid", SqlDbType.UniqueIdentifier);
                cmd.Parameters["@ToGuid"].Value = rGuid;

                // An empty or null table leaves both lists empty, so the optional parameters are
                // left out and the procedure's own defaults apply.
                if (classCollection != String.Empty && infoToKeepCollection != String.Empty)
                {
                    cmd.Parameters.AddWithValue("@classCollection", SqlDbType.VarChar);
                    cmd.Parameters["@classCollection"].Value = classCollection;
                    cmd.Parameters.AddWithValue("@infoToKeep", infoToKeepCollection);
                }

                cmd.ExecuteNonQuery();
            }
        }   

        /// <summary>
        /// Default rules: data classes go to the newer side unless it is empty, and parent
        /// associations are resolved by the left, right and not-empty flags together.
        /// </summary>
        public static void ResourceMerge(Guid lGuid, Guid rGuid, Hashtable dcOptionMaskHT, Hashtable raOptionMaskHT)
        {
            ResourceMerge(lGuid, rGuid, dcOptionMaskHT, raOptionMaskHT, MergeOptionMask.mergeKeepNewest | MergeOptionMask.mergeKeepIfNotNull, MergeOptionMask.mergeKeepLeft | MergeOptionMask.mergeKeepRight | MergeOptionMask.mergeKeepIfNotNull);
        }

        /// <summary>
        /// Merges in code inside one transaction. The right item is the target and is saved, and
        /// the left item is the source and is deleted. Per-class and per-association-type masks in
        /// the tables override the defaults given here.
        /// </summary>
        public static void ResourceMerge(Guid lGuid, Guid rGuid, Hashtable dcOptionMaskHT, Hashtable raOptionMaskHT, MergeOptionMask dcOptionMaskDefault, MergeOptionMask raOptionMaskDefault)
        {
            ResourceItem lItem = Item.GetItem(lGuid) as ResourceItem;
            if (lItem == null)
                throw new InvalidResourceGuidException();
            // Only the target is loaded writable, and it must pass CanModify before any change is
            // made.
            ResourceItem rItem = Item.GetItem(rGuid, ItemLoadFlags.Writeable) as ResourceItem;
            if (rItem == null)
                throw new InvalidResourceGuidException();
            if (!rItem.CanModify())
                throw new BrireRenUnauthorizedAccessException(string.Format(ResMgr.GETWRITEABLEITEMFAILED, rItem.Name));
            if (lItem.Guid == rItem.Guid)
                throw new InvalidResourceGuidException();
            if (lItem.ResourceTypeGuid != rItem.ResourceTypeGuid)
                throw new InvalidResourceTypeGuidException();

            // used in determining which data class takes precedence when MergeOption.mergeKeepNewest is specified
            Hashtable ldcModifiedTimes = GetDataClassModifiedTimes(lItem.Guid);
            // The modified times are read before the transaction opens. They therefore reflect the
            // state before the merge, and only this state decides the newest rules.
            Hashtable rdcModifiedTimes = GetDataClassModifiedTimes(rItem.Guid);
            // used in determining which association takes precedence when MergeOption.mergeKeepNewest is specified
            Hashtable lraModifiedTimes = GetAssociationModifiedTimes(lItem.Guid, true);
            Hashtable rraModifiedTimes = GetAssociationModifiedTimes(rItem.Guid, true);

            // clean up data classes, singletons, and child and parent resource associations. do this in one database transaction
            using (DatabaseContext cntx = DatabaseContext.GetContext(true))
            {
                // process data classes
                foreach (ResourceDataClass dc in rItem.Data.ResourceDataClasses)
                {
                    // A mask of 0 from the table or the default means the right side's data is
                    // kept unchanged.
                    MergeOptionMask dcOption = dcOptionMaskDefault;
                    if (dcOptionMaskHT != null && dcOptionMaskHT[dc.Guid] != null)
                        dcOption = (MergeOptionMask)dcOptionMaskHT[dc.Guid];

                    // get rItem data class data
                    ResourceDataTable rdt = dc.GetResourceTable(rItem.Guid) as ResourceDataTable;
                    // create the output data table
                    DataTable dt = new DataTable(rdt.TableName);
                    // The output table copies only the right side's column names and types. Left
                    // rows are copied into these columns alone.
                    foreach (System.Data.DataColumn dcl in rdt.Columns)
                        dt.Columns.Add(new DataColumn(dcl.ColumnName, dcl.DataType));

                    // if data class does not exist in lItem or there is no specified option for this data class
                    // then just copy rItem data class data to the newly created data table
                    ResourceDataClass lcdc = lItem.Data.ResourceDataClasses[dc.Guid] as ResourceDataClass;
                    // A data class that exists only on the right, or has no rule, is rewritten
                    // from its own rows. This write is skipped because the content is unchanged.
                    if (lcdc == null || dcOption == 0)
                    {
                        AppendDataRowsToDataTable(dt, rdt.Rows, dc.MultiRow);
                        SaveDataTableToResourceDataTable(rdt, dt);
                        continue;
                    }

                    // get lItem data class data
                    ResourceDataTable ldt = lcdc.GetResourceTable(lItem.Guid) as ResourceDataTable;

                    // The newest rule is used only when neither Left nor Right is set. If either
                    // is set, the explicit branch below wins, even when Newest is also set.
                    if ((dcOption & MergeOptionMask.mergeKeepNewest) != 0
                        && (dcOption & MergeOptionMask.mergeKeepLeft) == 0
                        && (dcOption & MergeOptionMask.mergeKeepRight) == 0)
                    {
                        object s;

                        // if nothing specified about left/right then determine which side takes precedence by checking modified date

                        // get modified time of the lItem data class, if present then use it
                        s = null;
                        // If a class has no modified time of its own, the whole item's modified
                        // date is used instead.
                        DateTime ldcModified = lItem.ModifiedDate;
                        s = ldcModifiedTimes[dc.Guid];
                        if (s != null && s != DBNull.Value)
                            ldcModified = (DateTime)s;

                        // get modified time of the rItem data class, if present then use it
                        s = null;
                        DateTime rdcModified = rItem.ModifiedDate;
                        s = rdcModifiedTimes[dc.Guid];
                        if (s != null && s != DBNull.Value)
                            rdcModified = (DateTime)s;

                        // if rdc modified later than or equal ldc, then
                        if (rdcModified >= ldcModified)
                        {
                            // if only populate if rdc is NULL and rdc has no data
                            if ((dcOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !DataClassHasData(rdt))
                                AppendDataRowsToDataTable(dt, ldt.Rows, dc.MultiRow);
                            // elseif only populate if rdc is NULL and rdc has data
                            // or no flags specified then take rdc
                            else
                                AppendDataRowsToDataTable(dt, rdt.Rows, dc.MultiRow);
                        }
                        // elseif ldc modified later than or equal rdc, then
                        else
                        {
                            // if only populate if rdc is NULL and ldc has no data
                            if ((dcOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !DataClassHasData(ldt))
                                AppendDataRowsToDataTable(dt, rdt.Rows, dc.MultiRow);
                            // elseif only populate if rdc is NULL and ldc has data
                            // or no flags specified then take ldc
                            else
                                AppendDataRowsToDataTable(dt, ldt.Rows, dc.MultiRow);
                        }
                    }
                    // based on what the flags were set to determine which side takes precedence
                    else
                    {
                        // With both Right and Left set, right rows go in first. For single-row
                        // classes the left append then adds nothing, because only the first row is
                        // kept.
                        if ((dcOption & MergeOptionMask.mergeKeepRight) != 0)
                        {
                            // if only populate if rdc is NULL and rdc has no data
                            if ((dcOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !DataClassHasData(rdt))
                                AppendDataRowsToDataTable(dt, ldt.Rows, dc.MultiRow);
                            // elseif only populate if rdc is NULL and rdc has data
                            // or no flags specified then take rdc
                            else
                                AppendDataRowsToDataTable(dt, rdt.Rows, dc.MultiRow);
                        }

                        if ((dcOption & MergeOptionMask.mergeKeepLeft) != 0)
                        {
                            // if only populate if rdc is NULL and ldc has no data
                            if ((dcOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !DataClassHasData(ldt))
                                AppendDataRowsToDataTable(dt, rdt.Rows, dc.MultiRow);
                            // elseif only populate if rdc is NULL and ldc has data
                            // or no flags specified then take ldc
                            else
                                AppendDataRowsToDataTable(dt, ldt.Rows, dc.MultiRow);
                        }
                    }

                    // persist newly saved data
                    SaveDataTableToResourceDataTable(rdt, dt);
                }

                // process parent resource associations
                foreach (ResourceAssociations ra in rItem.Data.ParentResourceAssociations)
                {
                    // Association options are looked up by association type guid, not by data
                    // class guid.
                    MergeOptionMask raOption = raOptionMaskDefault;
                    if (raOptionMaskHT != null && raOptionMaskHT[ra.ResourceAssociationType.Guid] != null)
                        raOption = (MergeOptionMask)raOptionMaskHT[ra.ResourceAssociationType.Guid];

                    GuidCollection gc = new GuidCollection();
                    ResourceAssociations lra = lItem.Data.ParentResourceAssociations[ra.ResourceAssociationType.Guid] as ResourceAssociations;
                    // if the ra doesn't exist in lItem or there is no specified option on the ra
                    // then just copy rItem resource associations to the temporary collection
                    if (lra == null || raOption == 0)
                    {
                        AppendAssociationResourceToCollection(gc, ra);
                        SaveAssociationResources(ra, gc);
                        continue;
                    }

                    // Unlike data classes, Newest here does not block the Left and Right branches
                    // below. All matching branches append to the same collection, and duplicates
                    // and extra singletons are dropped on append.
                    if ((raOption & MergeOptionMask.mergeKeepNewest) != 0)
                    {
                        object s;

                        // get modified time of the lItem resource association
                        s = null;
                        DateTime lraModified = lItem.ModifiedDate;
                        s = lraModifiedTimes[lra.ResourceAssociationType.Guid];
                        if (s != null && s != DBNull.Value)
                            lraModified = (DateTime)s;

                        // get modified time of the rItem resource association
                        s = null;
                        DateTime rraModified = rItem.ModifiedDate;
                        s = rraModifiedTimes[ra.ResourceAssociationType.Guid];
                        if (s != null && s != DBNull.Value)
                            rraModified = (DateTime)s;

                        // if rra modified later than or equal lra, then
                        if (rraModified >= lraModified)
                        {
                            // if only populate if rra is NULL and rra has no resource association
                            if ((raOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !AssociationHasResources(ra))
                                AppendAssociationResourceToCollection(gc, lra);
                            // elseif only populate if rra is NULL and rra has resource associations
                            // or no flags specified then take rra
                            else
                                AppendAssociationResourceToCollection(gc, ra);
                        }
                        // elseif lra modified later than or equal rra, then
                        else
                        {
                            // if only populate if rra is NULL and lra has no resource associations
                            if ((raOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !AssociationHasResources(lra))
                                AppendAssociationResourceToCollection(gc, ra);
                            // elseif only populate if rra is NULL and lra has resource assocations
                            // or no flags specified then take lra
                            else
                                AppendAssociationResourceToCollection(gc, lra);
                        }
                    }

                    // based on what the flags were set determine which side takes precedence
                    if ((raOption & MergeOptionMask.mergeKeepRight) != 0)
                    {
                        // if only populate if rra is NULL and rra has no resource associations
                        if ((raOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !AssociationHasResources(ra))
                            AppendAssociationResourceToCollection(gc, lra);
                        // elseif only populate if rra is NULL and rra has resource associations
                        // or no flags specified then keep rra
                        else
                            AppendAssociationResourceToCollection(gc, ra);
                    }

                    if ((raOption & MergeOptionMask.mergeKeepLeft) != 0)
                    {
                        // if only populate if rra is NULL and lra has no resource associations
                        if ((raOption & MergeOptionMask.mergeKeepIfNotNull) != 0 && !AssociationHasResources(lra))
                            AppendAssociationResourceToCollection(gc, ra);
                        // elseif only populate if rra is NULL and lra has resource associations
                        // or no flags specified then keep lra
                        else
                            AppendAssociationResourceToCollection(gc, lra);
                    }

                    // persist newly saved data
                    SaveAssociationResources(ra, gc);
                }

                // NOTE: Merge does not happen for child associations
                //       so just union the rItem's and lItem's of a same kind

                // process child resource associations
                foreach (ResourceAssociations ca in lItem.Data.ChildResourceAssociations)
                {
                    ResourceAssociations rca = rItem.Data.ChildResourceAssociations[ca.ResourceAssociationType.Guid] as ResourceAssociations;
                    if (rca == null)
                        continue;
                    GuidCollection gc = new GuidCollection();
                    AppendAssociationResourceToCollection(gc, rca);
                    AppendAssociationResourceToCollection(gc, ca);
                    SaveAssociationResources(rca, gc);
                }

                // save the item and return
                rItem.Save();
                lItem.Delete();
                cntx.Commit();
            }
        }

        /// <summary>
        /// Returns -1, 0 or 1 when the left resource's latest change time is older than, equal to,
        /// or newer than the right's. Each latest time is the newest of the item date, its data
        /// class times and its child association times.
        /// </summary>
        public static int CompareResourceModificationTimes(Guid lGuid, Guid rGuid)
        {
            ResourceItem lItem = Item.GetItem(lGuid) as ResourceItem;
            // Neither lookup is checked for null. An unknown guid or a non-resource item throws
            // NullReferenceException at the ModifiedDate read.
            ResourceItem rItem = Item.GetItem(rGuid) as ResourceItem;

            DateTime lModified = lItem.ModifiedDate;
            DateTime rModified = rItem.ModifiedDate;

            Hashtable ldcModifiedTimes = GetDataClassModifiedTimes(lGuid);
            Hashtable rdcModifiedTimes = GetDataClassModifiedTimes(rGuid);

            DateTime mtime;
            foreach (DictionaryEntry dce in ldcModifiedTimes)
            {
                mtime = (DateTime)dce.Value;
                if (mtime > lModified)
                    lModified = mtime;
            }
            foreach (DictionaryEntry dce in rdcModifiedTimes)
            {
                mtime = (DateTime)dce.Value;
                if (mtime > rModified)
                    rModified = mtime;
            }

            // false selects the child association rows, where the guid matches
            // ChildResourceAssociations, while the merge uses parent rows.
            Hashtable lraModifiedTimes = GetAssociationModifiedTimes(lGuid, false);
            Hashtable rraModifiedTimes = GetAssociationModifiedTimes(rGuid, false);
            DateTime ramtime;
            foreach (DictionaryEntry dce in lraModifiedTimes)
            {
                ramtime = (DateTime)dce.Value;
                if (ramtime > lModified)
                    lModified = ramtime;
            }
            foreach (DictionaryEntry dce in rraModifiedTimes)
            {
                ramtime = (DateTime)dce.Value;
                if (ramtime > rModified)
                    rModified = ramtime;
            }

            if (lModified < rModified)
                return -1;
            else if (lModified > rModified)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Maps each inventory class guid to its data change date, or to its row modified date when
        /// no data change date is set. Adding the same class guid twice throws ArgumentException.
        /// </summary>
        internal static Hashtable GetDataClassModifiedTimes(Guid resGuid)
        {
            Hashtable dcHT = new Hashtable();

            TypedRecordset<DCModifiedTimeRow> records =
                UtilitiesDAL.Instance.spCMDB_GetDataClassModifiedTimes(resGuid);
            foreach (DCModifiedTimeRow record in records)
            {
                if(record.DataLastChangedDate.HasValue)
                    dcHT.Add(record.InventoryClassGuid, record.DataLastChangedDate);
                else
                    dcHT.Add(record.InventoryClassGuid, record.ModifiedDate);
            }
            return dcHT;
        }

        /// <summary>
        /// A table counts as having data only if some row has a non-null value outside the
        /// bookkeeping columns "_id" and "_ResourceGuid". Rows whose other columns are all null
        /// count as empty.
        /// </summary>
        internal static bool DataClassHasData(ResourceDataTable dt)
        {
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // see if there is any data from within the row
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (dc.ColumnName == "_id" || dc.ColumnName == "_ResourceGuid")
                            continue;

                        object x = dr[dc.ColumnName];
                        if (x != null && x != DBNull.Value)
                            return true;
                    }
                }
            }
            return false;
        }

        internal static void AppendDataRowsToDataTable(DataTable dt, System.Data.DataRowCollection drCol, bool isMultiRow)
        {
            foreach (DataRow dr in drCol)
            {
                // A single-row class keeps only the first row, which also stops rows from a second
                // append.
                if (!isMultiRow && dt.Rows.Count > 0) break;
                DataRow ndr = dt.NewRow();
                bool copyValues = false;
                foreach (DataColumn dc in dt.Columns)
                {
                    // This check always passes, since it tests the table's own columns. The source
                    // row therefore needs every one of these columns, or the indexer throws.
                    if (dt.Columns.Contains(dc.ColumnName))
                    {
                        copyValues = true;
                        ndr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                }
                if (copyValues)
                    dt.Rows.Add(ndr);
            }
        }

        /// <summary>
        /// Writes the merged rows only if they differ from the stored ones. The comparison is by
        /// column name and row position, on string forms of the values. The name unchanged is true
        /// when a difference is found.
        /// </summary>
        internal static void SaveDataTableToResourceDataTable(ResourceDataTable rdt, DataTable dt)
        {
            if (rdt.Rows.Count == dt.Rows.Count && rdt.Columns.Count == dt.Columns.Count)
            {
                bool unchanged = false;
                for (int i = 0; i < rdt.Rows.Count && !unchanged; i++)
                {
                    foreach (DataColumn dc in rdt.Columns)
                    {
                        DataColumn compDC = dt.Columns[dc.ColumnName];
                        if (compDC == null)
                        {
                            unchanged = true;
                            break;
                        }
                        object lcolVal = rdt.Rows[i][dc.ColumnName];
                        object rcolVal = dt.Rows[i][compDC.ColumnName];
                        if (System.Convert.ToString(lcolVal) != System.Convert.ToString(rcolVal))
                        {
                            unchanged = true;
                            break;
                        }
                    }
                }
                // Same count and same values, so the save is skipped.
                if (!unchanged) return;
            }
            // clear out existing rows
            foreach (DataRow dr in rdt.Rows)
                dr.Delete();
            // populate the resource data table with merged rows
            foreach (DataRow dr in dt.Rows)
            {
                DataRow ndr = rdt.NewRow();
                // ItemArray copies by position, which relies on dt having been built with rdt's
                // column order.
                ndr.ItemArray = dr.ItemArray;
                rdt.Rows.Add(ndr);
            }
            rdt.Save();
        }

        /// <summary>
        /// Gives, for each association type, the newest creation time of the resource's association
        /// rows as parent or child. The table name prefix comes only from the bool, and the guid is
        /// passed as a parameter.
        /// </summary>
        internal static Hashtable GetAssociationModifiedTimes(Guid resGuid, bool isParent)
        {
            Hashtable assocHT = new Hashtable();

            using (DatabaseContext cntx = DatabaseContext.GetContext())
            {
                DataTable dt = new DataTable();
                string sqlStr = string.Format(@"
					select distinct ResourceAssociationTypeGuid, [ModifiedDate] = max(CreatedDate)
					from ResourceAssociation
					where ({0}ResourceGuid = @ResourceGuid)
					group by ResourceAssociationTypeGuid", isParent ? "Parent" : "Child");

                SqlDataAdapter sda = cntx.CreateDataAdapter(sqlStr) as SqlDataAdapter;
                sda.SelectCommand.Parameters.AddWithValue("@ResourceGuid", resGuid);
                sda.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                    assocHT.Add((Guid)dr[0], (DateTime)dr[1]);
            }
            return assocHT;
        }

        internal static bool AssociationHasResources(ResourceAssociations ra)
        {
            if (ra.IsSingletonAssociation)
            {
                // A singleton counts as empty when it holds Guid.Empty.
                return ra.SingletonResource != Guid.Empty;
            }
            else
            {
                return ra.Resources.Count > 0;
            }
        }

        internal static void AppendAssociationResourceToCollection(GuidCollection gc, ResourceAssociations ra)
        {
            if (ra.IsSingletonAssociation)
            {
                // A singleton adds only when the collection is still empty, so the first side
                // appended wins.
                if (gc.Count < 1 && ra.SingletonResource != Guid.Empty)
                    gc.Add(ra.SingletonResource);
            }
            else
            {
                foreach (Guid g in ra.Resources)
                {
                    // Empty guids and duplicates are skipped, so appending both sides gives a
                    // union in order of first appearance.
                    if (g != Guid.Empty && !gc.Contains(g))
                        gc.Add(g);
                }
            }
        }

        internal static void SaveAssociationResources(ResourceAssociations ra, GuidCollection gc)
        {
            if (ra.IsSingletonAssociation)
            {
                // A singleton that is empty and would stay empty is not saved. A singleton that
                // has a value is always rewritten, even with the same value.
                if (ra.SingletonResource == Guid.Empty && (gc.Count < 1 || gc[0] == Guid.Empty))
                    return;
            }
            else
            {
                // Same count and every current guid present means the set is unchanged, and this
                // holds because gc has no duplicates. In that case the save is skipped.
                if (ra.Resources.Count == gc.Count)
                {
                    bool unchanged = false;
                    foreach (Guid g in ra.Resources)
                    {
                        if (!gc.Contains(g))
                        {
                            unchanged = true;
                            break;
                        }
                    }
                    if (!unchanged) return;
                }
            }

            // clear out existing ra data
            if (ra.IsSingletonAssociation)
                ra.SingletonResource = Guid.Empty;
            else
                ra.Resources.Clear();
            // populate ra with merged list
            if (gc.Count > 0)
            {
                if (ra.IsSingletonAssociation)
                    ra.SingletonResource = gc[0];
                else
                {
                    foreach (Guid g in gc)
                        ra.Resources.Add(g);
                }
            }
            ra.Save();
        }
    }
}
