/*
 * Pairs an instance name with two long counters, count and tick count, both starting at zero.
 */
namespace Brareza.TaskManagement.Common.Execution.Engine {
    internal class InstanceCounterEntry {
        internal string m_instanceName;
        internal long m_nCount;
        internal long m_nTickCount = 0;

        internal InstanceCounterEntry(string instanceName) {
            m_instanceName = instanceName;
        }
    }
}
