using System.Text;

namespace Alvovio.Installation.Logging
{
    /// <summary>
    /// Hands out one cached StringBuilder per thread; Exit returns the text and takes the builder
    /// back for the next Get on that thread.
    /// </summary>
    internal static class StringBuilderOps
    {
        private const int MaxCachedCapacity = 8192;

        [System.ThreadStatic]
        private static StringBuilder _cached;

        public static StringBuilder Get()
        {
            StringBuilder builder = _cached;
            _cached = null;
            return builder ?? new StringBuilder(256);
        }

        public static string Exit(ref StringBuilder builder)
        {
            string text = builder.ToString();
            if (builder.Capacity <= MaxCachedCapacity)
            {
                builder.Length = 0;
                _cached = builder;
            }
            builder = null;
            return text;
        }
    }
}
