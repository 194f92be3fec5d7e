// Stand-in for the native SLIC licensing calls under slic_net. It has no licence store and verifies no licence text,
// so it always refuses: lookups answer "not found", installs "invalid licence", enumerations hold no licence.
using System;
using System.Runtime.InteropServices;

public static unsafe class Module1
{
    // Native error codes, mirrored by slic_net.slic_error_code.
    private const int success = 0;
    private const int licensenotfound = 3;
    private const int invalidlicense = 4;

    public static slic_cpp.LicenseManagerTemp* CreateLicenseManagerTemp()
    {
        return (slic_cpp.LicenseManagerTemp*)Marshal.AllocHGlobal(sizeof(slic_cpp.LicenseManagerTemp));
    }

    public static slic_cpp.LicenseManagerPersist* CreateLicenseManagerPersist()
    {
        return (slic_cpp.LicenseManagerPersist*)Marshal.AllocHGlobal(sizeof(slic_cpp.LicenseManagerPersist));
    }

    // Deleting destructors: bit 0 of flags frees the object's memory.
    public static void zo(slic_cpp.LicenseManagerTemp* p, uint flags) { Free(p, flags); }
    public static void zo(slic_cpp.LicenseManagerPersist* p, uint flags) { Free(p, flags); }
    public static void zo(slic_cpp.LicenseEnum* p, uint flags) { Free(p, flags); }
    public static void zo(slic_cpp.LicenseInfo* p, uint flags) { Free(p, flags); }

    private static void Free(void* p, uint flags)
    {
        if ((flags & 1) != 0)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }

    // No licence text can be verified here, so the enumeration never holds a licence.
    public static int EnumLicenses(slic_cpp.LicenseManagerTemp* mgr, string licenses, slic_cpp.LicenseEnum** penum)
    {
        *penum = (slic_cpp.LicenseEnum*)Marshal.AllocHGlobal(sizeof(slic_cpp.LicenseEnum));
        return success;
    }

    public static bool LicenseEnum_MoveNext(slic_cpp.LicenseEnum* e) { return false; }
    public static slic_cpp.LicenseInfo* LicenseEnum_Current(slic_cpp.LicenseEnum* e) { return null; }

    public static int GetConsolidatedLicenseFile(slic_cpp.LicenseManagerPersist* mgr, bool A_0, out string text)
    {
        text = null;
        return licensenotfound;
    }

    public static int GetLicenseDir(slic_cpp.LicenseManagerPersist* mgr, out string dir)
    {
        dir = null;
        return licensenotfound;
    }

    public static int ReadLicenseFile(slic_cpp.LicenseManagerPersist* mgr, string path, out string text)
    {
        text = null;
        return licensenotfound;
    }

    public static int InstallLicense(slic_cpp.LicenseManagerPersist* mgr, string license)
    {
        return invalidlicense;
    }

    // This stand-in issues no licence object, so nothing can be read from one.
    public static int LicenseInfo_GetNamedOption(slic_cpp.LicenseInfo* lic, string name, out string value)
    {
        value = null;
        return licensenotfound;
    }

    private static Exception NoLicence() { return new InvalidOperationException("The SLIC stand-in issues no licence."); }
    public static bool brireren(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static bool aew(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static bool aev(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static uint aeu(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static string LicenseInfo_GetFeatureName(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static string LicenseInfo_GetVersion(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static DateTime LicenseInfo_GetStartDate(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static DateTime LicenseInfo_GetEndDate(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static int LicenseInfo_GetExpirationDays(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
    public static int LicenseInfo_GetTrialware(slic_cpp.LicenseInfo* lic) { throw NoLicence(); }
}
