/*
 * Maps each registered class that implements INSMessage to its stored type name, keyed by its
 * class GUID. Load reads these pairs from the database.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.NS.Messaging;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement
{
    public class NSMessageCollection : Dictionary<NSClassGuid, string>
    {
        public NSMessageCollection()
        {
        }

        public void Load()
        {
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                using (SqlCommand sqlCommand = (SqlCommand) context.CreateCommand())
                {
                    sqlCommand.CommandText =
                        "select ci.[ClassGuid], c.[Type]" +
                        "    from [dbo].Class c" +
                        "       join [dbo].ClassInterface ci on ci.[ClassGuid] = c.[Guid]" +
                        "    where ci.[InterfaceGuid] = @interfaceGuid" +
                        "    order by c.[Type] asc";
                    // The filter uses the interface type's GUID, so only classes linked to
                    // INSMessage in ClassInterface are returned.
                    sqlCommand.Parameters.Add("@interfaceGuid", SqlDbType.UniqueIdentifier).Value =
                        typeof(INSMessage).GUID;
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            // Dictionary.Add throws on a key that is already present, so calling
                            // Load twice on the same collection without clearing it fails on the
                            // first repeated class.
                            Add(new NSClassGuid(sqlDataReader.GetGuid(0)),
                                sqlDataReader.GetString(1));
                        }
                    }
                }
            }
        }
    }
}
