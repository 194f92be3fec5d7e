namespace Brareza.NS.ContextManagement
{
    /// <summary>
    /// Occurs when either new or already existing progress has been reported. Progress id is suppied with each event.
    /// Progress id  will continually be provided with each event for announcenment.
    /// </summary>
    public delegate void ProgressEvent(Progress progress);

    /// <summary>
    /// Occurs when progress has been updated with percentage
    /// </summary>
    public delegate void ProgressPercentageUpdatedEvent(Progress progress);

    /// <summary>
    /// Occurs when progress has been updated with new message
    /// </summary>
    public delegate void ProgressStatusMessageUpdatedEvent(Progress progress);
}
