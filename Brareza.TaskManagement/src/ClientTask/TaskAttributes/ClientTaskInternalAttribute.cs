/*
 * Declares an empty, serializable marker attribute that carries no data.
 */
using System;

namespace Brareza.TaskManagement.ClientTask.TaskAttributes
{
    [Serializable] 
    public class ClientTaskInternalAttribute : Attribute
    {
        public ClientTaskInternalAttribute()
        {
        }
    }
}
