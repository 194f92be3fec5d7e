using System;

namespace Brareza.WebControls
{
    /// <summary>
    /// Event data for moving between the steps of a wizard.
    /// </summary>
    public class WizardEventArgs : EventArgs
    {
        /// <summary>
        /// The index of the step being moved to.
        /// </summary>
        public int MoveToIndex = -1;

        /// <summary>
        /// The index of the currently active step.
        /// </summary>
        public int ActiveIndex = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="moveToIndex">The index of the step being moved to.</param>
        /// <param name="activeIndex">The index of the currently active step.</param>
        public WizardEventArgs(int moveToIndex, int activeIndex)
        {
            // The constructor arguments overwrite the -1 field defaults, so -1 survives only if a
            // caller passes it or later assigns it.
            MoveToIndex = moveToIndex;
            ActiveIndex = activeIndex;
        }
    }
}
