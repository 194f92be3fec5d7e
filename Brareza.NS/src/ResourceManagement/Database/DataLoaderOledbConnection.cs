/*
 * Adds nothing to BatchSqlClientConnection; it is an obsolete alias that calls that class's public
 * constructor.
 */
using System;

namespace Brareza.NS.ResourceManagement.Database
{
    [Obsolete("Please use BatchSqlClientConnection")]
    public class DataLoaderOledbConnection : BatchSqlClientConnection
    {
        public DataLoaderOledbConnection() : base() { }
    }
}
