// Stand-in for the native SLIC object types that slic_net holds by pointer; this stand-in keeps no licence data in them.
namespace slic_cpp
{
    public struct LicenseManagerTemp
    {
    }

    public struct LicenseManagerPersist
    {
    }

    public struct LicenseEnum
    {
    }

    public struct LicenseInfo
    {
    }
}
