using System;
using System.Runtime.InteropServices;
using System.Security;

namespace slic_net
{
    public partial class LicenseInfoHandle :IDisposable
    {
        /// <summary>
        /// Shared with every copy of this handle; the native resource is released when it reaches
        /// zero.
        /// </summary>
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseInfo* _Resource;
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.dec_count();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The new handle shares the resource and adds one to the shared count.
        /// </summary>
        public LicenseInfoHandle(LicenseInfoHandle rhs)
        {
            this.copy(rhs);
        }

        public unsafe slic_cpp.LicenseInfo* op_MemberSelection()
        {
            return _Resource;
        }

        private unsafe void copy(LicenseInfoHandle rhs)
        {
            // Drops any share this handle already holds before adopting rhs, so a reassigned
            // handle does not leak its old count.
            this.dec_count();
            this._Counter = rhs._Counter;
            this._Resource = rhs._Resource;
            SCounter r = this._Counter;
            if (r != null)
            {
                r.Inc();
            }
        }
    }
}
