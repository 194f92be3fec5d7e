/*
 * Extends the temporary license manager with a second, persistent native manager used for
 * license-directory and license-file operations. Each call fetches the native pointer from its own
 * handle and forwards it to Module1. A non-success return code becomes a SlicException, and
 * strings come back through out parameters.
 */
using System.Runtime.ExceptionServices;

namespace slic_net
{
    class LicenseManagerPersist : LicenseManagerTemp, ILicenseManagerPersist
    {
        private readonly LicenseManagerPersistHandle _pmgr;

        public unsafe LicenseManagerPersist()
        {
            // The base LicenseManagerTemp constructor has already run by now, so each instance
            // owns two native managers.
            _pmgr = new LicenseManagerPersistHandle(Module1.CreateLicenseManagerPersist());
        }
        public unsafe virtual string LicenseDir
        {
            get
            {
                string dir;
                SlicException.Check(Module1.GetLicenseDir(GetManagerPersist(), out dir));
                return dir;
            }
        }
        public unsafe virtual string GetConsolidatedLicenseFile(bool A_0)
        {
            string text;
            SlicException.Check(Module1.GetConsolidatedLicenseFile(GetManagerPersist(), A_0, out text));
            return text;
        }
        public unsafe virtual string ReadLicenseFile(string path)
        {
            string text;
            SlicException.Check(Module1.ReadLicenseFile(GetManagerPersist(), path, out text));
            return text;
        }
        public unsafe virtual void InstallLicense(string license)
        {
            SlicException.Check(Module1.InstallLicense(GetManagerPersist(), license));
        }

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
                    // Base disposal runs inside try, so the persistent handle is still disposed in
                    // finally if it throws. The base class's public Dispose reaches this override
                    // through virtual dispatch.
                    base.Dispose(true);
                }
                finally
                {
                    _pmgr.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
