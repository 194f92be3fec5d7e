/*
 * Reference count shared by handle copies. Inc and Dec change it atomically through Interlocked
 * and return the new value, which dec_count compares with zero to decide when to let go of the
 * native pointer.
 */
using System.Threading;

namespace slic_net
{
    class SCounter
    {
        private int _Count;
        public SCounter(int val)
        {
            _Count = val;
        }
        public SCounter()
        {
            _Count = 0;
        }
        public int Inc()
        {
            return Interlocked.Increment(ref _Count);
        }
        public int Dec()
        {
            return Interlocked.Decrement(ref _Count);
        }
        public int op_Implicit()
        {
            return _Count;
        }
        public static int op_PointerDereference(SCounter val)
        {
            return val._Count;
        }
    }
}
