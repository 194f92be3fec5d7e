namespace Brareza.DotNetLib.Text
{
    /// <summary>
    /// Callback which allows derived classes not to subclass the whole processor.
    /// </summary>
    /// <remarks>
    /// 	<para>
    /// 	Warning callback should be defined as non-static as Garbage collector might collect
    /// 	the immediate object in the middle when the callback will be passed as a
    /// 	parameter to the method in the base class.
    /// 	</para>
    /// </remarks>
    /// <param name="tokenText"></param>
    /// <param name="tokenName"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public delegate string TokenValueCallback(string tokenText, string tokenName, object state);
}
