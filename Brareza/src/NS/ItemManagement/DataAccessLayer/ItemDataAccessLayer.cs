/*
 * Runs three stored procedures that record a class, its replication flag for a product and its
 * hierarchy migration direction. Each method passes alternating parameter names and values to
 * DatabaseAbilities.ExecuteNonQuery and returns its int result.
 */
namespace Brareza.NS.ItemManagement.DataAccessLayer
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Generated data access layer.
    /// </summary>
    public abstract partial class ItemDataAccessLayer : Brareza.NS.DataAccessLayer.DataAccessLayer<ItemDataAccessLayer>
    {
        /// <summary>
        /// Executes the spClassInsUpd stored procedure
        /// </summary>
        public int spClassInsUpd(Guid Guid, string Type, string Assembly)
        {
            // The int returned is whatever ExecuteNonQuery reports, passed back unchanged.
            return Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "spClassInsUpd", "@Guid", Guid, "@Type", Type, "@Assembly", Assembly);
        }

        /// <summary>
        /// Executes the spClassProductReplicationInsUpd stored procedure
        /// </summary>
        public int spClassProductReplicationInsUpd(Guid ClassGuid, Guid ProductGuid, bool Replicable)
        {
            return Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "spClassProductReplicationInsUpd", "@ClassGuid", ClassGuid, "@ProductGuid", ProductGuid, "@Replicable", Replicable);
        }

        /// <summary>
        /// Stores a class's hierarchy migration direction; RegisterClass calls this with 0 when the
        /// direction is NotSupported.
        /// </summary>
        public int spHierarchyClassDirectionInsUpd(Guid ClassGuid, int Direction)
        {
            return Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "spHierarchyClassDirectionInsUpd", "@ClassGuid", ClassGuid, "@Direction", Direction);
        }
    }
}
