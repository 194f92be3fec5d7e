using System;
using System.Collections;

namespace Brareza.NS.ContextManagement
{
    /// <summary>
    /// Implemented by long running activies (DelayedActivities) that want to report administrator of their progress -
    /// while delayed activity is processing.
    /// </summary>
    public interface IProgressProvider
    {
        /// <summary>
        /// called by parent activity (container)
        /// </summary>
        /// <param name="arguments">context arguments, guid</param>
        Progress CreateProgress(Hashtable arguments);
    }
}
