using System;

namespace Brareza.Common.Singletons
{
    /// <summary>
    /// A value made by its factory on first use and kept from then on.
    /// </summary>
    public sealed class Singleton<T> where T : class
    {
        private readonly object _syncRoot = new object();
        private readonly bool _isThreadSafe;
        private Func<T> _factory;
        private volatile T _value;

        public Singleton(Func<T> factory)
            : this(true, factory)
        {
        }

        /// <param name="isThreadSafe">true: threads wait for the one that creates the value, so the factory runs once.</param>
        public Singleton(bool isThreadSafe, Func<T> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            _isThreadSafe = isThreadSafe;
            _factory = factory;
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        public bool IsValueCreated
        {
            get { return _value != null; }
        }

        public T Value
        {
            get
            {
                T value = _value;
                if (value != null)
                {
                    return value;
                }
                if (!_isThreadSafe)
                {
                    return Create();
                }
                lock (_syncRoot)
                {
                    return _value ?? Create();
                }
            }
        }

        /// <summary>
        /// The value if it has been made, else null; never runs the factory.
        /// </summary>
        public T Peek()
        {
            return _value;
        }

        private T Create()
        {
            T value = _factory();
            _value = value;
            return value;
        }
    }
}
