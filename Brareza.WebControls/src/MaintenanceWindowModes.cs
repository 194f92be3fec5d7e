namespace Brareza.WebControls
{
    /// <summary>
    /// mode in which to open maintenance window
    /// </summary>
    public enum MaintenanceWindowModes
    {
        /// <summary>Nested Mode</summary>
        Nested,
        /// <summary>StandAlone Mode</summary>
        StandAlone,
        SubControl
    }


}
