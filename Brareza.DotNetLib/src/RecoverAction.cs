namespace Brareza.DotNetLib
{
    /// <summary>
    /// Action taken to recover from a failure.
    /// </summary>
    public enum RecoverAction
    {
        /// <summary>
        /// Stored numeric values identify the action, so existing numbers must not be reassigned.
        /// </summary>
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

    internal delegate void ReadLineCompletedCallback(string data);
}
