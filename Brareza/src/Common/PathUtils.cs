using System.IO;

namespace Brareza.Common
{
    /// <summary>
    /// Helpers for file and path names.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Returns the name with every character that a path may not hold replaced by the given one.
        /// </summary>
        public static string ValidateName(string name, char replacement)
        {
            if (name == null)
                return null;
            foreach (char c in Path.GetInvalidPathChars())
                name = name.Replace(c, replacement);
            return name;
        }
    }
}
