using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;

namespace Brareza.SoftwareManagement.ClientTasks
{
    /// <summary>
    /// Context to mark the job that is used outside the CompositeTaskHandler context.
    /// </summary>
    sealed class StandAloneQdTaskContext : CurrentOperationContext<StandAloneQdTaskContext>
    {
        // The operation name that identifies the context.
        private const string DefaultOperation = "StandAloneQDTask";

        /// <summary>
        /// Creates the context.
        /// </summary>
        /// <returns>Returns a new instance of StandAloneQDTaskContext if there is no
        /// current one for this thread.</returns>
        public static StandAloneQdTaskContext CreateContext()
        {
            // GetContext is called with false, so per the summary an existing context for this
            // thread is returned rather than a new one.
            return GetContext(DefaultOperation, false);
        }

        /// <summary>
        /// This method determines whether we are in a context of this class.
        /// </summary>
        /// <returns>True, when in this context, false otherwise.</returns>
        public static bool InContext
        {
            // This is only true while the current operation is exactly "StandAloneQDTask". Nested
            // operations with other names read as false.
            get { return CurrentOperation == DefaultOperation; }
        }
    }
}
