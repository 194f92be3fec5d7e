/*
 * Short string codes named like the status Guids in Guids, plus the path of the detailed import
 * page.
 */
namespace Brareza.SoftwareManagement.Constants
{
    public static class StringConstants
    {
        // Resource Configuration
        public const string PackageDownloadStatus = "PDS";
        public const string TaskRunStatus = "TRS";
        public const string DownloadStartedAt = "DST";
        public const string DownloadCompletedAt = "DCT";
        public const string PackageSourceLocation = "PSL";
        public const string PackageDestinationLocation = "PDL";
        public const string PackageDownloadRate = "PDR";
        public const string PackageSize = "PS";
        public const string FailureMessage = "FM";
        /// <summary>
        /// Computed once at type initialization from PathService; the const codes above are inlined
        /// into callers, but reading this field runs that call.
        /// </summary>
        public static readonly string DetailedImport = string.Format("{0}/Dialogs/dlgFullImport.aspx", PathService.GetSWDWin32VirtualDir());
    }
}
