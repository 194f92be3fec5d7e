namespace Brareza.Common.Collections.Generic
{
    // One shared empty set per element type, for answers with no members; it is never to be added to.
    public static class EmptySet<T>
    {
        public static readonly ISet<T> Instance = new Set<T>();
    }
}
