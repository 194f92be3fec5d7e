/*
 * Declares an abstract data-access member that takes an include and an exclude collection guid,
 * both as strings, and returns a DataTable.
 */
using System.Data.SqlClient;
using System.Data;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.Settings.DataAccessLayer
{
    public abstract class AssignComputersPrimaryUserAsOwnerDAL : DataAccessLayer<AssignComputersPrimaryUserAsOwnerDAL>
    {
        public abstract DataTable spGetComputer_PrimaryOwner(string includeCollectionGuid, string excludeCollectionGuid);
    }
}
