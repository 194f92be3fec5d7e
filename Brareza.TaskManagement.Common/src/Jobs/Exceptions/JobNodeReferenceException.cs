/*
 * Declares a serializable exception type with only a parameterless constructor.
 */
using System;

namespace Brareza.TaskManagement.Common.Jobs.Exceptions
{
    [Serializable]
    public class JobNodeReferenceException : ApplicationException
    {
        public JobNodeReferenceException() : base() {}        
    }
}
