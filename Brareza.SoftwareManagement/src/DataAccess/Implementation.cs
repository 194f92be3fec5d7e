/*
 * Writes inventory results into the platform's resource model. Association data goes to a
 * ResourceAssociationImporter. Component states, execution info and record removals become rows of
 * a data class, committed through a BatchSqlClientConnection. NsLinqExtensions lets a sequence
 * call these bridge methods in fluent style, with the INsFrameworkBridge passed as the last
 * argument rather than fixed.
 */
#region using are located here

using System;
using System.Collections;
using System.Collections.Generic;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.SoftwareManagement.Constants;

#endregion

namespace Brareza.SoftwareManagement.DataAccess
{
    public sealed class NsFrameworkBridgeImpl : INsFrameworkBridge
    {
        #region INsFrameworkBridge Members

        /// <summary>
        /// Builds a new importer on each call and loads the whole sequence as one
        /// ResourceAssociationDataCollection.
        /// </summary>
        public void UpdateResourceAssociations(IEnumerable<ResourceAssociationData> resourceAssociations)
        {
            Brareza.NS.ResourceManagement.ResourceAssociationImporter imp = new ResourceAssociationImporter(false);
            imp.LoadResourceAssociations(new ResourceAssociationDataCollection(resourceAssociations));
        }

        public void ImportSoftwareComponentStates(IEnumerable<SoftwareComponentState> scStates)
        {
            // The target data class is loaded by its constant Guid, and the rows are built in
            // memory before any connection is opened.
            DataClassRowCollection obj = new DataClassRowCollection(Item.GetItem<DataClass>(Constants.DataClasses.SoftwareComponentState));
            foreach (SoftwareComponentState state in scStates)
            {
                // Per state, AddResource starts a row for the component Guid, column c0 gets the
                // ToString text of IsManaged, and AddRow appends the row.
                obj.AddResource(state.ComponentGuid, false);
                obj.SetColumn("c0", state.IsManaged.ToString());
                obj.AddRow();
            }

            // The using block disposes the batch connection as soon as CommitData returns or
            // throws.
            using (BatchSqlClientConnection conn = new BatchSqlClientConnection())
            {
                obj.CommitData(conn);
            }
        }

        public void ImportSoftwareExecutionInfo(IEnumerable<KeyExecutable> seStates)
        {
            DataClassRowCollection obj = new DataClassRowCollection(Item.GetItem<DataClass>(Constants.DataClasses.SoftwareExecution));
            foreach (KeyExecutable state in seStates)
            {
                obj.AddResource(state.FileResourceGuid, false);
                // Execution info is written to column c1, not c0, as the text of IsMetered.
                obj.SetColumn("c1", state.IsMetered.ToString());
                obj.AddRow();
            }

            using (BatchSqlClientConnection conn = new BatchSqlClientConnection())
            {
                obj.CommitData(conn);
            }
        }

        public void RemoveDataClassRecords(IEnumerable<Guid> resourceGuids, Guid dataclassGuid)
        {
            // The data class comes from the caller's Guid, not a constant.
            DataClassRowCollection obj = new DataClassRowCollection(Item.GetItem<DataClass>(dataclassGuid));
            foreach (Guid state in resourceGuids)
            {
                // Only resources are added here; no column is set and AddRow is not called before
                // the commit.
                obj.AddResource(state, false);
            }

            using (BatchSqlClientConnection conn = new BatchSqlClientConnection())
            {
                obj.CommitData(conn);
            }
        }

        #endregion
    }

    public static class NsLinqExtensions
    {
        #region Linq extensions.

        /// <summary>
        /// Each extension only forwards to the bridge, moving the sequence from the receiver
        /// position to the first argument.
        /// </summary>
        public static void UpdateResourceAssociations(this IEnumerable<ResourceAssociationData> resourceAssociations,
            INsFrameworkBridge nsFrameworkBridge)
        {
            nsFrameworkBridge.UpdateResourceAssociations(resourceAssociations);
        }

        public static void ImportSoftwareComponentStates(this IEnumerable<SoftwareComponentState> scStates,
            INsFrameworkBridge nsFrameworkBridge)
        {
            nsFrameworkBridge.ImportSoftwareComponentStates(scStates);
        }

        public static void ImportSoftwareExecutionInfo(this IEnumerable<KeyExecutable> seStates, INsFrameworkBridge nsFrameworkBridge)
        {
            nsFrameworkBridge.ImportSoftwareExecutionInfo(seStates);
        }

        public static void RemoveDataClassRecords(this IEnumerable<Guid> resourceGuids, Guid dataclassGuid, INsFrameworkBridge nsFrameworkBridge)
        {
            nsFrameworkBridge.RemoveDataClassRecords(resourceGuids, dataclassGuid);
        }

        #endregion
    }

}
