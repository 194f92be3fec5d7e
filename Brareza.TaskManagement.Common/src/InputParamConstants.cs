namespace Brareza.TaskManagement.Common
{
    using System.Runtime;
    using System.Runtime.CompilerServices;

	/// <summary>
	/// Constants related to Tasks and Task instances
	/// </summary>
	public static class InputParamConstants
	{
		/// <summary>
		/// The parameter name for the assigned resources
		/// </summary>
        public static string ResourcesParameterName
        {
            // Parameter names start with '@'; the string values are the keys, so renaming one
            // breaks matching on stored parameters.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@AssignedResources"; }
        }

		/// <summary>
		/// The parameter name for the completion requirements
		/// </summary>
        public static string CompletionRequirements
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@CompRequirements"; }
        }
        /// <summary>
        /// The resources the task fails before it runs, each with the reason
        /// </summary>
        public static string ResourcesToFailParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@ResourcesToFail"; }
        }
        /// <summary>
        /// Expanded resources
        /// </summary>
        public static string ExpandedResourcesParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@ResourcesExpanded"; }
        }
		/// <summary>
		/// The parameter name for the alert user property
		/// </summary>
        public static string AlertUserParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@AlertUser"; }
        }
		/// <summary>
		/// The parameter name for the alert prompt text.
		/// </summary>
        public static string PromptTextParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@PromptText"; }
        }
		/// <summary>
		/// The parameter name for the max defer time.
		/// </summary>
        public static string MaxDeferTimeParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@MaxDeferTime"; }
        }
		/// <summary>
		/// The parameter name for whether or not to allow the client to cancel the task.
		/// </summary>
        public static string AllowCancelParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@AllowCancel"; }
        }
		/// <summary>
		/// The parameter name for whether or not to override maintenance windows.
		/// </summary>
        public static string OverrideMaintenanceWindowsParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@OverrideMaintenanceWindows"; }
        }
		/// <summary>
		/// The parameter name containing token definitions for this task.
		/// </summary>
        public static string TokenDefinitions
        {
            // This name starts with two '@' characters, unlike the others; keep both when matching
            // it.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@@TokenDefinitions"; }
        }
        /// <summary>
        /// The parameter name for forcing a task to be non-interruptable after its first execution.
        /// </summary>
        public static string ForceNonInterruptableParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@ForceNonInterruptable"; }
        }
        /// <summary>
        /// The parameter name for the task schedule.
        /// </summary>
        public static string TaskSchedulerParameterName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return "@TaskSchedule"; }
        }
	}
}
