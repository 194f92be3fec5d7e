/*
 * Holds one serialized parameter row as three strings (key, type, value) at column indexes 0 to 2.
 */
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.TaskManagement.DAL
{
    public class SerializedParameterDal
    {
        [ColumnNumber(0)]
        public string PropertyKey;

        [ColumnNumber(1)]
        public string ParamType;

        [ColumnNumber(2)]
        public string ParamValue;
    }
}
