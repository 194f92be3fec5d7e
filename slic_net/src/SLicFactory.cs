/*
 * Each call builds a new manager; the persistent one creates both a temporary and a persistent
 * native manager.
 */
namespace slic_net
{
    public static class SLicFactory
    {
        public static ILicenseManagerTemp GetLicenseManagerTemp() { return new LicenseManagerTemp(); }
        public static ILicenseManagerPersist GetLicenseManagerPersist() { return new LicenseManagerPersist(); }
    }
}
