namespace Brareza.WebControls
{
    /// <summary>
    /// The mode in which to open the policy scheduler
    /// </summary>
    public enum PolicyScheduleModes
    {
        /// <summary>Open in a Dialog</summary>
        Dialog,
        /// <summary>Open in a Nested Page Widget</summary>
        Nested,
        /// <summary>Open in a StandAlone window</summary>
        StandAlone,
        // Embedded in the control that schedules (as Nested)
        ControlScheduling = Nested
    }


}
