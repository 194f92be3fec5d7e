namespace slic_net
{
    public interface ILicenseManagerPersist : ILicenseManagerTemp
    {
        string LicenseDir { get; }
        string GetConsolidatedLicenseFile(bool A_0);
        string ReadLicenseFile(string path);
        void InstallLicense(string license);
    }
}
