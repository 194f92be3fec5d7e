using System.Web;

namespace Brareza.NS.UI.Helpers
{
    public static class WebHelpers
    {
        public static bool IsIE(this HttpBrowserCapabilities browser)
        {
            // Either browser name may be reported for Internet Explorer, so both are accepted.
            return browser.Browser == "IE" || browser.Browser == "InternetExplorer";
        }

        public static bool IsVmlSupported(this HttpBrowserCapabilities browser)
        {
            // HACK: VML is only supported by IE 8 in non-IE 9 standards mode,
            // which cannot be easily detected.  Just check for version 8 as a
            // work-around.
            return browser.IsIE() && browser.MajorVersion == 8;
        }
    }
}
