using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.TaskManagement.DAL
{
    public class TaskPopulation
    {
        [ColumnNumber(0)]
        public string Table;

        [ColumnNumber(1)]
        public int Rows;
    }
}
