using System;
using Alvovio.Installation.Logging;
using Alvovio.Installation.Xml;

namespace Alvovio.Installation.Automation.Console
{
    /// <summary>
    /// Loads the product listing named on the command line, with its language file when a second
    /// path is given, and prints each product's name and version.
    /// </summary>
    public static class SimApplication
    {
        public static int Main(string[] args)
        {
            try
            {
                string listingPath = args.Length > 0 ? args[0] : null;
                string languagePath = args.Length > 1 ? args[1] : null;
                ProductListing pl = PLManager.Load(listingPath, languagePath, Environment.Is64BitOperatingSystem ? ProcessorType.x64 : ProcessorType.x86);
                LogActivity.ReportInfo(string.Format("Loaded product listing '{0}' with {1} products.", listingPath, pl.Products.Count));
                foreach (Product product in pl.Products.Values)
                    System.Console.WriteLine("{0} {1}", product.Name, product.Version);
                return 0;
            }
            catch (Exception e)
            {
                LogActivity.ReportException("Loading the product listing failed.", e);
                System.Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message);
                return 1;
            }
        }
    }
}
