/*
 * Builds the site-relative virtual paths for the web pages, scripts and images, all rooted at
 * /Brareza. Each method formats a fixed suffix onto another method's result, so changing the root
 * or a parent method moves every path built on it.
 */
namespace Brareza.SoftwareManagement
{
	public static class PathService
	{
        /// <summary>
        /// Root for every other path in this class. The other methods only append to it.
        /// </summary>
        public static string GetBrarezaVirtualDir()
        {
            return string.Format("{0}", "/Brareza");
        }

        public static string GetBrarezaImagesVirtualDir()
        {
            return string.Format("{0}/Images", GetBrarezaVirtualDir());
        }

        public static string GetNSVirtualDir()
        {
            return string.Format("{0}/NS", GetBrarezaVirtualDir());
        }

        public static string GetResourceVirtualDir()
        {
            return string.Format("{0}/Resource", GetBrarezaVirtualDir());
        }
		
		/// <summary>
		/// Returns the same text as GetBrarezaVirtualDir, /Brareza.
		/// </summary>
		public static string GetSWDRootVirtualDir()
        {
            return string.Format("{0}", GetBrarezaVirtualDir());
        }
        /// <summary>
        /// Gives /Brareza/SoftwareManagement. The KnownAs and PackageRepositoryConfig items build
        /// their icon and page URLs from it.
        /// </summary>
        public static string GetBaseSWDVirtualDir()
        {
            return string.Format("{0}/SoftwareManagement", GetBrarezaVirtualDir());
        }
         
        /// <summary>
        /// Gives /Brareza/SWDForTaskServer, a sibling of the SoftwareManagement folder rather than
        /// a child of it.
        /// </summary>
        public static string GetBaseTSPVirtualDir()
        {
            return string.Format("{0}/SWDForTaskServer", GetBrarezaVirtualDir());
        }

        public static string GetBaseSWDIncludesVirtualDir()
        {
            return string.Format("{0}/Includes", GetBaseSWDVirtualDir());
        }

        public static string GetBaseSWDImagesVirtualDir()
        {
            return string.Format("{0}/Images", GetBaseSWDVirtualDir());
        }

        public static string GetNSIncludesVirtualDir()
        {
            return string.Format("{0}/Includes", GetNSVirtualDir());
        }

        public static string GetNSImagesVirtualDir()
        {
            return string.Format("{0}/Images", GetNSVirtualDir());
        }

        /// <summary>
        /// Built on GetSWDWin32VirtualDir, which resolves to the same /Brareza/SoftwareManagement
        /// as GetBaseSWDVirtualDir. The result is /Brareza/SoftwareManagement/SWPortal.
        /// </summary>
        public static string GetSWRVirtualDir()
        {
            return string.Format("{0}/SWPortal", GetSWDWin32VirtualDir());
        }

        public static string GetSWRPortalVirtualDir()
        {
            return string.Format("{0}/Portal", GetSWRVirtualDir());
        }

        public static string GetSWRWizardVirtualDir()
        {
            return string.Format("{0}/SoftwarePortalWizard", GetSWRVirtualDir());
        }

        /// <summary>
        /// The image folder is /Brareza/SoftwareManagement/Images/SWPortal, a different path from
        /// the portal itself.
        /// </summary>
        public static string GetSWRImagesVirtualDir()
        {
            return string.Format("{0}/SWPortal", GetBaseSWDImagesVirtualDir());
        }

        /// <summary>
        /// Gives /Brareza/NS/QuickStart.aspx with a fixed ConsoleGuid query argument appended as a
        /// literal.
        /// </summary>
        public static string GetSoftwarePortalURL()
        {
            return string.Format("{0}/QuickStart.aspx?ConsoleGuid=8c1df39e-8135-41d7-ba75-985b03af8ede", GetNSVirtualDir());
        }
        /// <summary>
        /// Reaches /Brareza/SoftwareManagement through GetSWDRootVirtualDir instead of calling
        /// GetBrarezaVirtualDir directly.
        /// </summary>
        public static string GetSWDWin32VirtualDir()
        {
            return string.Format("{0}/SoftwareManagement", GetSWDRootVirtualDir());
        }
	}
}
