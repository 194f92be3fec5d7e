using System;

namespace slic_net
{
    partial class LicenseManagerPersistHandle : IDisposable
    {
        /// <summary>
        /// Shared count for the native persistent manager, separate from the temporary manager's
        /// count.
        /// </summary>
        private SCounter _Counter;
        private unsafe slic_cpp.LicenseManagerPersist* _Resource;

        /// <summary>
        /// Valid only while a count is held on this handle.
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
