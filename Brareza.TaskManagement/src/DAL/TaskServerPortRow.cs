using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.TaskManagement.DAL
{
    public class TaskServerPortRow
    {
        [ColumnNumber(0)]
        public int? HttpPort;

        [ColumnNumber(1)]
        public int? HttpsPort;
    }
}
