/*
 * Declares an empty internal class that carries only a fixed Guid attribute.
 */
namespace Brareza.NS.StandardItems.Messaging
{
    using System.Runtime.InteropServices;

    [Guid("79888afb-6100-46e7-a5ad-54d62b8a953f")]
    internal class Schemas
    {
    }
}
