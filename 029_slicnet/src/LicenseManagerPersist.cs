using System.Runtime.ExceptionServices;

namespace slic_net
{
    /// <summary>
    /// Holds two native handles: the inherited temporary one and this persistent one.
    /// </summary>
    class LicenseManagerPersist : LicenseManagerTemp, ILicenseManagerPersist
    {
        private readonly LicenseManagerPersistHandle _pmgr;

        protected virtual unsafe slic_cpp.LicenseManagerPersist* GetManagerPersist()
        {
            return _pmgr.GetHandle();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {
                    // The finally block makes sure the persistent handle is released even if
                    // releasing the base handle throws.
                    base.Dispose(true);
                }
                finally
                {
                    _pmgr.Dispose();
                }
            }
            else
            {
                // Finalizer path: handles are not touched, because managed members may already be
                // finalized.
                base.Dispose(false);
            }
        }
    }
}
