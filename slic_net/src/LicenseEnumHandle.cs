/*
 * Shares one native LicenseEnum pointer among handle copies through an SCounter reference count.
 * The pointer constructor starts the count at 1, the copy constructor joins an existing count, and
 * Dispose decrements it. Only the decrement that reaches zero hands the pointer to Module1.zo and
 * clears both fields, so later Dispose calls on that handle do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace slic_net
{
    public class LicenseEnumHandle : IDisposable
    {
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseEnum* _Resource;

        public LicenseEnumHandle(LicenseEnumHandle rhs)
        {
            // Example: handle A built from a pointer has count 1, and new LicenseEnumHandle(A)
            // raises it to 2. Disposing A leaves 1, and disposing this copy then reaches 0 and
            // hands the pointer to Module1.zo.
            this.copy(rhs);
        }
        public LicenseEnumHandle()
        {
        }

        public unsafe slic_cpp.LicenseEnum* op_MemberSelection()
        {
            return _Resource;
        }
        private unsafe void copy(LicenseEnumHandle rhs)
        {
            // Drops whatever this handle held before it takes rhs's share; in the copy constructor
            // both fields are still null, so this does nothing.
            this.dec_count();
            this._Counter = rhs._Counter;
            this._Resource = rhs._Resource;
            SCounter r = this._Counter;
            if (r != null)
            {
                r.Inc();
            }
        }
        private unsafe void dec_count()
        {
            SCounter r = this._Counter;
            if (r != null && r.Dec() == 0)
            {
                try
                {
                    IDisposable disposable = this._Counter as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    slic_cpp.LicenseEnum* r2 = this._Resource;
                    if (r2 != null)
                    {
                        Module1.zo(r2, 1u);
                    }
                }
                finally
                {
                    // The fields are cleared in finally, so they are reset even if the native call
                    // throws.
                    this._Counter = null;
                    this._Resource = (slic_cpp.LicenseEnum*)null;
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
        public unsafe LicenseEnumHandle(slic_cpp.LicenseEnum* r)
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
                    this._Resource = (slic_cpp.LicenseEnum*)null;
                    Module1.zo(r, 1u);
                    throw;
                }
            }
        }
    }
}
