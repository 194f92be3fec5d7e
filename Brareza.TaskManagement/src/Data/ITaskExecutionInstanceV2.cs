/*
 * Extends the task execution instance contract with loading of child instances into a dictionary
 * keyed by instance guid, and with kill overloads that report counts. Each overload with a ref
 * argument returns an int and passes back through that argument a count of instances not killed;
 * the widest overloads also take a DatabaseContext. It carries the same COM guid as
 * ITaskExecutionInstance.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using System;

namespace Brareza.TaskManagement.Data
{
    [Guid("45e91a2e-37ef-4168-8143-dea482113ee4")]
    [System.Obsolete("Obsoleted in 8.0 All members of this interface will be moved to the interface ITaskExecutionInstance in a future release. This interface will removed.")]
    public interface ITaskExecutionInstanceV2 : ITaskExecutionInstance
    {
        /// <summary>
        /// The optional ignoreOrphaned flag defaults to false when callers leave it out.
        /// </summary>
        Dictionary<Common.TaskInstanceGuid, Common.Data.IBaseTaskExecutionInstance> LoadChildInstances(bool ignoreOrphaned = false);

        #region Kill
        int Kill(ref int nNotKilled);

        int Kill(Common.Execution.ExecutionResult res, ref int nNotKilled);

        int Kill(DatabaseContext ctx, Common.Execution.ExecutionResult res, ref int nNotKilled);

        int KillChildInstances(ref int nNotKilled);

        void KillChildInstances(Common.Execution.ExecutionResult res);

        int KillChildInstances(Common.Execution.ExecutionResult res, ref int nNotKilled);

        int KillChildInstances(DatabaseContext ctx, Common.Execution.ExecutionResult res, ref int nNotKilled);
        #endregion
    }
}
