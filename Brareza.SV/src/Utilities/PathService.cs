/*
 * Supplies fixed virtual directory paths under /Brareza. The derived paths are built from
 * GetNSVirtualDir or GetSVVirtualDir, so changing either of those two changes every path that
 * depends on it.
 */
using Brareza.NS.Logging;

namespace Brareza.SV.Utilities
{
    public class PathService
    {
        /// <summary>
        /// The private constructor keeps the class static-only.
        /// </summary>
        private PathService(){}

        public static string GetBrarezaVirtualDir()
        {
            return "/Brareza";
        }

        public static string GetBrarezaImagesVirtualDir()
        {
            return "/Brareza/Images";
        }

        public static string GetNSVirtualDir()
        {
            return "/Brareza/NS";
        }

        public static string GetResourceVirtualDir()
        {
            return "/Brareza/Resource";
        }

        public static string GetSVVirtualDir()
        {
            return "/Brareza/Brareza.SV.Web";
        }

        public static string GetNSIncludesVirtualDir()
        {
            // Gives "/Brareza/NS/Includes". GetBrarezaAgentVirtualDir likewise gives
            // "/Brareza/NS/Brareza Agent", with its space left unencoded.
            return string.Format("{0}/Includes", GetNSVirtualDir());
        }

        public static string GetSVImagesDir()
        {
            return string.Format("{0}/Images", GetSVVirtualDir());
        }

        public static string GetNSImagesVirtualDir()
        {
            return string.Format("{0}/Images", GetNSVirtualDir());
        }

        public static string GetBrarezaAgentVirtualDir()
        {
            return string.Format("{0}/Brareza Agent", GetNSVirtualDir());
        }

    }
}
