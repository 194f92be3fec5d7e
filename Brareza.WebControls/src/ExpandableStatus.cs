namespace Brareza.WebControls
{
    /// <summary>
    /// Used by ExpandableControls to determine which state and icon they should display.
    /// </summary>
    public enum ExpandableStatus
    {
        /// <summary>
        /// Members map to expandable control states and their icons.
        /// </summary>
        Default,
        On,
        Off,
        Ok,
        Warning,
        Disabled,
        Enabled,
        NotInstalled,
        Critical,
        Installed,
        Active,
        Inactive
    };


}
