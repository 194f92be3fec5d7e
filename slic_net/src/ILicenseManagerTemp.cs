using System;

namespace slic_net
{
    public interface ILicenseManagerTemp : IDisposable
    {
        ILicenseEnum EnumLicenses(string licenses);
    }
}
