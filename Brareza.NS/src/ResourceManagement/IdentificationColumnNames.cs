/*
 * Static holder of the column name strings used for operating system identification. The values
 * are display-style names containing spaces, such as "OS Version", not bare identifiers.
 */
namespace Brareza.NS.ResourceManagement
{
    internal static class IdentificationColumnNames
    {
        public const string OsCanonicalName = "OS Canonical Name";
        public const string OsComparableVersion = "OS Comparable Version";
        public const string OsSystemMask = "OS System Mask";

        public const string SystemType = "System Type";
        public const string OsName = "OS Name";
        public const string OsType = "OS Type";
        public const string OsVersion = "OS Version";
        public const string OsRevision = "OS Revision";
        public const string OsMajorVersion = "OS Major Version";
        public const string OsMinorVersion = "OS Minor Version";
        public const string OsBuildNumber = "OS Build Number";
    }
}
