namespace Brareza.NS.StandardItems.Collection
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
    using System.Runtime.InteropServices;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.Logging;

	/// <summary>
	/// A secured, or filtered collection, is a collection that applies a security filter for resources added to the collection. 
	/// After each resource is added to a secured filter collection, a check ensures that only resources in the parent filter collection are mapped 
	/// to the secured filter collection.
    /// </summary>
    [Serializable]
    [Guid("77E8234F-EDD2-4bae-843C-41AEF4C5040E")]
    [Obsolete("6.0 Collections will be completely unsupported at some future date.")]
    public class SecuredResourceCollection : ResourceCollection 
	{
		/// <summary>
		/// Reference hint under which the parent secured collection is stored.
		/// </summary>
		public static string SecuredCollectionHint
		{
			get { return "securedCollection"; }
		}

		public SecuredResourceCollection() {}

		/// <summary>
		/// Empty guid when no parent reference exists. Setting replaces any earlier reference, so
		/// there is at most one parent.
		/// </summary>
		public System.Guid SecuredCollectionGuid
		{
			get
			{
                    ItemReference reference = References.GetSingleton(SecuredCollectionHint);
                    if (reference == null) return System.Guid.Empty;
                    return reference.ChildItemGuid;
			}
			set
			{
				References.ClearReferences(SecuredCollectionHint);
                References.Add(value, SecuredCollectionHint, ItemReferenceType.SingletonChild);
			}

		}

        /// <summary>
        /// Adds a step after the base exclusions that deletes from the temporary table every
        /// resource not in the parent secured collection. With no parent set the guid is empty, so
        /// probably every row is removed.
        /// </summary>
        protected override void AddExcludedMembershipString( SqlCommand command, string TemporaryTableName )
        {
            base.AddExcludedMembershipString(command, TemporaryTableName);
            
            string _secured =  string.Format(@"
/* remove unsecured resource */
DELETE FROM {0} WHERE NOT EXISTS
	( SELECT cm.ResourceGuid FROM CollectionMembership cm 
		WHERE cm.CollectionGuid=@parentSecuredCollectionGuid and {0}.ResourceGuid = cm.ResourceGuid) ;
", TemporaryTableName );

            command.CommandText += _secured;
            
            try
            {
                // If the parameter cannot be added, the SQL still refers to it and only a warning
                // is logged.
                command.Parameters.Add("@parentSecuredCollectionGuid", SqlDbType.UniqueIdentifier).Value = this.SecuredCollectionGuid;
            }
            catch (Exception ex)
            {
                EventLog.ReportWarning("Failed to add parentSecuredCollectionGuid parameter: ", ex.ToString());                                
            }
        }

    }
}
