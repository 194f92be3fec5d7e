/*
 * Row-holder classes for data-access results; every public field carries a ColumnNumber attribute
 * giving its column index, counting from 0.
 */
using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.TaskManagement.DAL
{
    [Obsolete(@"Not in use since 7.5 SP1.")]
    public class ClientInfoDal
    {
        [ColumnNumber(0)]
        public Guid Guid;

        [ColumnNumber(1)]
        public string Name;
    }

    /// <summary>
    /// Holds a resource's network addressing as four strings at indexes 0 to 3.
    /// </summary>
    public class ResourceNetworkInfoDal
    {
        [ColumnNumber(0)]
        public string MacAddress;

        [ColumnNumber(1)]
        public string IpAddress;

        [ColumnNumber(2)]
        public string SubnetMask;

        [ColumnNumber(3)]
        public string Subnet;
    }
}
