using System.Reflection;

namespace Alvovio.Installation.Helpers
{
    /// <summary>
    /// The assemblies that hold the server's classes reached by reflection.
    /// </summary>
    public static class Utils
    {
        // The server's Brareza.NS and standard-items classes are built into this library assembly.
        public static Assembly BrarezaNS
        {
            get { return typeof(Utils).Assembly; }
        }

        public static Assembly BrarezaNSStandardItems
        {
            get { return typeof(Utils).Assembly; }
        }
    }
}
