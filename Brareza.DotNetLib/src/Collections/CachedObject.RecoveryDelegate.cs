/*
 * Delegate that returns an object for a given key object.
 */
using Brareza.DotNetLib.Exceptions;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Collections
{
    public delegate object CachedObjectRecoveryDelegate(object key);
}
