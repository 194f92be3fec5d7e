/*
 * Reference-counts one native LicenseInfo pointer shared by handle copies. The pointer constructor
 * starts an SCounter at 1, copies increment it, and each Dispose decrements it. The decrement that
 * reaches zero hands the pointer to Module1.zo and clears both fields, so further Dispose calls on
 * that handle are no-ops.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace slic_net
{
    public partial class LicenseInfoHandle :IDisposable
    {
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseInfo* _Resource;

        public unsafe LicenseInfoHandle(slic_cpp.LicenseInfo* r)
        {
            this._Resource = r;
            if (r != null)
            {
                try
                {
                    this._Counter = new SCounter(1);
                }
                catch (Exception)
                {
                    this._Counter = null;
                    this._Resource = (slic_cpp.LicenseInfo*)null;
                    // Creating the counter failed, so the pointer goes to Module1.zo and the
                    // exception is rethrown; the new object never holds a pointer without a count.
                    Module1.zo(r, 1u);
                    throw;
                }
            }
        }
        private unsafe void dec_count()
        {
            SCounter r = this._Counter;
            if (r != null && r.Dec() == 0)
            {
                slic_cpp.LicenseInfo* r2 = this._Resource;
                try
                {
                    if (r2 != null)
                    {
                        Module1.zo(r2, 1u);
                    }
                }
                finally
                {
                    // The fields are reset in finally, so a throwing native call still leaves the
                    // handle empty.
                    this._Counter = null;
                    this._Resource = (slic_cpp.LicenseInfo*)null;
                }
            }
        }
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
            // Releases any earlier share first; in the copy constructor both fields are still
            // null, so this is a no-op.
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
