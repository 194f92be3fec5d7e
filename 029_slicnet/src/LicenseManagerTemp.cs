using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Tracing;

namespace slic_net
{
    partial class LicenseManagerTempHandle : IDisposable
    {
        /// <summary>
        /// Shared count for the native temporary manager, released in dec_count when it reaches
        /// zero.
        /// </summary>
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseManagerTemp* _Resource;
        public LicenseManagerTempHandle() { }

        /// <summary>
        /// Raw pointer, valid only while this handle or another copy still holds a count.
        /// </summary>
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
    /// <summary>
    /// Each instance owns one handle share and gives it back on Dispose.
    /// </summary>
    class  LicenseManagerTemp : ILicenseManagerTemp
    {
        private readonly LicenseManagerTempHandle _pmgr;

        protected virtual unsafe slic_cpp.LicenseManagerTemp* GetManager()
        {
            return _pmgr.GetHandle();
        }

        /// <summary>
        /// Releases only the temporary manager handle; the persistent subclass adds its own handle.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                // Drops this object's count on the native manager.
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
