/*
 * Maps one result row of device counts by column position and derives the unassigned count.
 */
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.TaskManagement.DAL
{
    public sealed class TaskDeviceSummaryRow
    {
        [ColumnNumber(0)]
        public int TotalDevices;

        [ColumnNumber(1)]
        public int TaskServers;

        [ColumnNumber(2)]
        public int Active;

        [ColumnNumber(3)]
        public int Inactive;

        [ColumnNumber(4)]
        public int Unmanaged;

        /// <summary>
        /// Devices in none of the three states: 100 total with 60, 20 and 5 gives 15.
        /// </summary>
        public int Unassigned => TotalDevices - ( Active + Inactive + Unmanaged );
    }
}
