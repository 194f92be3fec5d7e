namespace Brareza.NS.ItemManagement.DataAccessLayer
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Generated data access layer.
    /// </summary>
    public class ItemDataAccessLayer
    {
        /// <summary>
        /// Singleton Instance member variable.
        /// </summary>
        private static ItemDataAccessLayer _instance;

        /// <summary>
        /// Lock object for the singleton instance.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Instance property.
        /// </summary>
        public static ItemDataAccessLayer Instance
        {
            get
            {
                // Double-checked lock: the second null check stops two threads that both passed
                // the first check from each creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new ItemDataAccessLayer();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Executes the spClassInsUpd stored procedure
        /// </summary>
        public int spClassInsUpd(Guid Guid, string Type, string Assembly)
        {
            // Parameters are given as name/value pairs in order, following the stored procedure's
            // parameter names.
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
        /// Direction is stored as the integer value RegisterClass passes in; NotSupported arrives
        /// as 0.
        /// </summary>
        public int spHierarchyClassDirectionInsUpd(Guid ClassGuid, int Direction)
        {
            return Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "spHierarchyClassDirectionInsUpd", "@ClassGuid", ClassGuid, "@Direction", Direction);
        }
    }
}
