/*
 * Defines a concrete task status inserter that declares only an empty constructor, so its behavior
 * comes from BaseTaskStatusInserter.
 */
using Brareza.NS.Logging;

using Brareza.TaskManagement.Common.Data;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.ClientTask.Data
{
    internal class DefaultTaskStatusInserter : BaseTaskStatusInserter
    {
        public DefaultTaskStatusInserter() 
        {
        }
    }
}
