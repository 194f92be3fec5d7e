/*
 * Holds a native temporary license manager and uses it to enumerate licenses in license text.
 * LicenseManagerTempHandle reference-counts the native pointer with an SCounter that starts at 1,
 * and hands the pointer to Module1.zo when the count reaches zero. LicenseManagerTemp creates this
 * handle in its constructor, reads the pointer through the virtual GetManager on every call, and
 * releases it in Dispose. Dispose(bool) is virtual so that LicenseManagerPersist can also release
 * its own native manager.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Tracing;

namespace slic_net
{
    partial class LicenseManagerTempHandle : IDisposable
    {
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseManagerTemp* _Resource;
        /// <summary>
        /// Leaves both fields null, so GetHandle returns null and Dispose does nothing.
        /// </summary>
        public LicenseManagerTempHandle() { }

        public unsafe LicenseManagerTempHandle(slic_cpp.LicenseManagerTemp* r)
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
                    this._Resource = (slic_cpp.LicenseManagerTemp*)null;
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
                slic_cpp.LicenseManagerTemp* r2 = this._Resource;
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
                    this._Resource = (slic_cpp.LicenseManagerTemp*)null;
                }
            }
        }

        public unsafe slic_cpp.LicenseManagerTemp* GetHandle()
        {
            return _Resource;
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
    }
    class  LicenseManagerTemp : ILicenseManagerTemp
    {
        private readonly LicenseManagerTempHandle _pmgr;

        public unsafe LicenseManagerTemp()
        {
            _pmgr = new LicenseManagerTempHandle(Module1.CreateLicenseManagerTemp());
        }
        /// <summary>
        /// Licenses found in the given license text; SlicException when the native call fails.
        /// </summary>
        public unsafe virtual ILicenseEnum EnumLicenses(string licenses)
        {
            slic_cpp.LicenseEnum* penum;
            // The native call writes the enumeration pointer into penum. If it returns an error
            // code, Check throws before any LicenseEnum or handle is created.
            SlicException.Check(Module1.EnumLicenses(GetManager(), licenses, &penum));
            // The new handle starts its count at 1, and the returned LicenseEnum holds it until it
            // is disposed.
            return new LicenseEnum(new LicenseEnumHandle(penum));
        }

        protected virtual unsafe slic_cpp.LicenseManagerTemp* GetManager()
        {
            return _pmgr.GetHandle();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                // Releases this manager's count; the native pointer goes to Module1.zo only when
                // the count drops to zero.
                _pmgr.Dispose();
            }
        }   

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
