using System;

namespace Brareza.Common.Caching
{
    // A cache asks its Load handlers for data; a handler puts what it loaded in LoadedData.
    public class LoadEventArgs<T> : EventArgs
    {
        public T LoadedData { get; set; }
    }
}
