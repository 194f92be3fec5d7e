using System.Data.SqlClient;


using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;

using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Query;




namespace Brareza.NS.StandardItems.Collection
{
}
