namespace Brareza.DotNetLib.EventSystem
{
    /// <summary>
    /// Raises event specified and invokes all handlers stored in the specified instance of the
    /// <c>HandlersStorage</c> class.
    /// </summary>
    /// <param name="eventSender"></param>
    /// <param name="evt"></param>
    public delegate void BrarezaEventDelegate(object eventSender, BaseEvent evt);
}
