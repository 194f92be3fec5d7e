/*
 * Declares database cleanup operations as abstract methods, each tied by its ProcedureName
 * attribute to a stored procedure that deletes excess or orphaned task-management rows; no method
 * body is written here. Several procedures are declared twice: once without arguments and once
 * with maxChunk, or once more with an added completionThreshold. Every method is marked
 * RetryOnDeadlock, and the orphan deletions declare their int result as affected rows.
 */
using System;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement.DAL
{
    public abstract class Maintenance:DataAccessLayer<Maintenance>
    {
        /// <summary>
        /// This method and the next three carry no ReturnValue attribute, unlike the orphan
        /// deletions below.
        /// </summary>
        [ProcedureName("tmDeleteExcessVersions")]
        [RetryOnDeadlock]
        public abstract int DeleteExcessVersions(long versionsToKeep);

        [ProcedureName(@"tmDeleteExcessWorkingTaskInstances")]
        [RetryOnDeadlock]
        public abstract int tmDeleteExcessWorkingTaskInstances(long threshold, int parentMode, int maxChunk);

        /// <summary>
        /// Same procedure as the previous overload, with an added nullable completionThreshold
        /// argument.
        /// </summary>
        [ProcedureName(@"tmDeleteExcessWorkingTaskInstances")]
        [RetryOnDeadlock]
        public abstract int tmDeleteExcessWorkingTaskInstances(long threshold, int parentMode, int maxChunk, DateTime? completionThreshold);

        /// <summary>
        /// onlyCompleted is a bool here, where the working-instance deletion takes an int
        /// parentMode in that position.
        /// </summary>
        [ProcedureName(@"tmDeleteExcessTaskSummaries")]
        [RetryOnDeadlock]
        public abstract int tmDeleteExcessTaskSummaries(long threshold, bool onlyCompleted, int maxChunk, DateTime? completionThreshold);

        /// <summary>
        /// This parameterless method and the maxChunk overload below name the same procedure; only
        /// the argument list differs.
        /// </summary>
        [ReturnValue(ReturnValueType.AffectedRows)]
        [ProcedureName(@"tmDeleteOrphanedTaskInstances")]
        [RetryOnDeadlock]
        public abstract int DeleteOrphanedTaskInstances();

        [ReturnValue(ReturnValueType.AffectedRows)]
        [ProcedureName(@"tmDeleteOrphanedTaskInstances")]
        [RetryOnDeadlock]
        public abstract int tmDeleteOrphanedTaskInstances(int maxChunk);

        [RetryOnDeadlock]
        [ReturnValue(ReturnValueType.AffectedRows)]
        [ProcedureName(@"tmDeleteOrphanedTaskInstanceParents")]
        public abstract int DeleteOrphanedTaskInstanceParents();

        [ProcedureName(@"tmDeleteOrphanedTaskInstanceParents")]
        [RetryOnDeadlock]
        [ReturnValue(ReturnValueType.AffectedRows)]
        public abstract int tmDeleteOrphanedTaskInstanceParents(int maxChunk);

        [ReturnValue(ReturnValueType.AffectedRows)]
        [RetryOnDeadlock]
        [ProcedureName(@"tmDeleteOrphanedTaskOutputPropertyValue")]
        public abstract int DeleteOrphanedTaskOutputPropertyValue();

        [RetryOnDeadlock]
        [ProcedureName(@"tmDeleteOrphanedTaskOutputPropertyValue")]
        [ReturnValue(ReturnValueType.AffectedRows)]
        public abstract int tmDeleteOrphanedTaskOutputPropertyValue(int maxChunk);

        /// <summary>
        /// Calling this method or the next one raises an obsolete warning at compile time.
        /// </summary>
        [ReturnValue(ReturnValueType.AffectedRows)]
        [ProcedureName(@"tmDeleteOrphanedTaskInstanceStatus")]
        [Obsolete(@"Not in use since 7.5 SP1.")]
        [RetryOnDeadlock]
        public abstract int tmDeleteOrphanedTaskInstanceStatus(int maxChunk);

        [RetryOnDeadlock]
        [ProcedureName(@"tmDeleteOrphanedTaskInstanceResults")]
        [ReturnValue(ReturnValueType.AffectedRows)]
        [Obsolete(@"Not in use since 7.5 SP1.")]
        public abstract int tmDeleteOrphanedTaskInstanceResults(int maxChunk);

        /// <summary>
        /// As with the other orphan pairs, both declarations name the same result-summary procedure
        /// and report affected rows.
        /// </summary>
        [ProcedureName(@"tmDeleteOrphanedTaskInstanceResultSummaries")]
        [RetryOnDeadlock]
        [ReturnValue(ReturnValueType.AffectedRows)]
        public abstract int DeleteOrphanedTaskInstanceResultSummaries();

        [ProcedureName(@"tmDeleteOrphanedTaskInstanceResultSummaries")]
        [ReturnValue(ReturnValueType.AffectedRows)]
        [RetryOnDeadlock]
        public abstract int tmDeleteOrphanedTaskInstanceResultSummaries(int maxChunk);
    }
}
