using System;

namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// Serves as the abstract base class for all the SQL profiler data.
    /// </summary>
    [Serializable]
    public abstract class SqlProfilerData : ProfilerData
    {
        private SqlProfilerDataType type;

        protected SqlProfilerData(SqlProfilerDataType type)
        {
            this.type = type;
        }

        public SqlProfilerDataType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Checks to see if event has a particular substring.
        /// </summary>
        public abstract bool ContainsSubstring(string substring);
    }
}
