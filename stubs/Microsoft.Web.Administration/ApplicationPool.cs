// Stand-in for Microsoft.Web.Administration.ApplicationPool, ApplicationPoolCollection and ObjectState.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool(string name)
        {
            Name = name;
            State = ObjectState.Started;
        }

        public string Name { get; private set; }

        public ObjectState State { get; private set; }

        public ObjectState Start()
        {
            State = ObjectState.Started;
            return State;
        }

        /// <summary>
        /// Only a running pool can be recycled; it is running again afterwards.
        /// </summary>
        public ObjectState Recycle()
        {
            if (State != ObjectState.Started)
                throw new InvalidOperationException("The application pool '" + Name + "' is not started.");
            return State;
        }
    }

    public sealed class ApplicationPoolCollection
    {
        private readonly List<ApplicationPool> _pools = new List<ApplicationPool>();

        /// <summary>
        /// Pool names are compared ignoring case; an unknown name gives null.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get { return _pools.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// A new pool starts automatically, as the server's autoStart default does.
        /// </summary>
        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool(name);
            _pools.Add(pool);
            return pool;
        }
    }
}
