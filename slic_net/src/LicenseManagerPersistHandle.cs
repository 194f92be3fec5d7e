/*
 * Owns the native LicenseManagerPersist pointer behind an SCounter reference count, which starts
 * at 1 when the handle is built from a non-null pointer. Dispose decrements the count. Only the
 * decrement that reaches zero hands the pointer to Module1.zo and clears the fields.
 */
using System;

namespace slic_net
{
    partial class LicenseManagerPersistHandle : IDisposable
    {
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseManagerPersist* _Resource;

        public unsafe LicenseManagerPersistHandle(slic_cpp.LicenseManagerPersist* r)
        {
            this._Resource = r;
            // A null pointer leaves the counter null, so Dispose on this handle does nothing and
            // GetHandle returns null.
            if (r != null)
            {
                try
                {
                    this._Counter = new SCounter(1);
                }
                catch (Exception)
                {
                    this._Counter = null;
                    this._Resource = (slic_cpp.LicenseManagerPersist*)null;
                    // Counter allocation failed, so the pointer goes to Module1.zo before the
                    // exception is rethrown.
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
                slic_cpp.LicenseManagerPersist* r2 = this._Resource;
                try
                {
                    if (r2 != null)
                    {
                        Module1.zo(r2, 1u);
                    }
                }
                finally
                {
                    this._Counter = null;
                    this._Resource = (slic_cpp.LicenseManagerPersist*)null;
                }
            }
        }

        /// <summary>
        /// Returns null once the count has reached zero, because dec_count clears the field.
        /// </summary>
        public unsafe slic_cpp.LicenseManagerPersist* GetHandle()
        {
            return _Resource;
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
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
    }

}
