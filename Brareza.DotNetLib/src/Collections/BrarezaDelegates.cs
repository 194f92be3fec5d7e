/*
 * Delegate that returns an object built from a caller-supplied context object.
 */
namespace Brareza.DotNetLib.Collections
{
    public delegate object BrarezaGetObjectDelegate(object contextData);
}
