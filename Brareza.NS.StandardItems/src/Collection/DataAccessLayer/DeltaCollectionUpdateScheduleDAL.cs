/*
 * Declares, without implementing, three stored-procedure calls for delta collection updates:
 * reading table-definition SQL, filling delta tables from a minimum update date, and updating one
 * collection by Guid.
 */
using System;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Collection.DataAccessLayer
{
    public abstract class DeltaCollectionUpdateScheduleDAL :
        DataAccessLayer<DeltaCollectionUpdateScheduleDAL>
    {
        public abstract void spDeltaUpdateTableDefinitionsGet( out string Sql );
        public abstract void spDeltaTablesPopulate( DateTime MinUpdateDate );
        public abstract void spDeltaUpdateCollection( Guid CollectionGuid );
    }
}
