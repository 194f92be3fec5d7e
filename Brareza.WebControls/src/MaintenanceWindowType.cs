namespace Brareza.WebControls
{
    /// <summary>
    /// Used to specify running policies types
    /// </summary>
    public enum MaintenanceWindowType
    {
        /// <summary>Logon Scripts</summary>
        UserLogon,
        /// <summary>Startup Scripts</summary>
        ComputerStartup,
        /// <summary>MaintenanceWindow Policy</summary>
        MaintenanceWindow,
        /// <summary>Fixed Time</summary>
        ScheduledTime
    }


}
