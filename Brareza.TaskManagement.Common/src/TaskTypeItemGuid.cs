/*
 * Gives task type item ids their own type derived from NSItemGuid; each constructor passes its
 * arguments unchanged to the matching base constructor. The class carries no Serializable
 * attribute.
 */
using System;

namespace Brareza.TaskManagement.Common
{
    public class TaskTypeItemGuid : NSItemGuid
    {
        public TaskTypeItemGuid() { }
        public TaskTypeItemGuid(System.Guid guid) : base(guid) { }
        public TaskTypeItemGuid(String g) : base(g) { }
        public TaskTypeItemGuid(Byte[] b) : base(b) { }
        public TaskTypeItemGuid(Int32 a, Int16 b, Int16 c, Byte[] d) : base(a, b, c, d) { }
        public TaskTypeItemGuid(Int32 a, Int16 b, Int16 c, Byte d, Byte e, Byte f, Byte g, Byte h, Byte i, Byte j, Byte k) : base(a, b, c, d, e, f, g, h, i, j, k) { }
    }
}
