using System;
using System.Collections.Generic;
using Brareza.DotNetLib.Text;
using Brareza.Diagnostics.Utility;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// Class that describes an item in the job document
    /// </summary>
    public class JobDocumentPath : List<Guid>
    {
        /// <summary>
        /// Converts the value to a string form that can be parsed by the Parse method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Guids are joined with dots, for example two guids become "g1.g2", which Parse splits
            // back into the list.
            return TextParsing.Combine(this, ".");
        }

        /// <summary>
        /// Parses a string and returns a document path, the string passed in should be in the
        /// form returned by the ToString method
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static JobDocumentPath Parse(string path)
        {
            // Every segment must be a valid guid; an empty string or stray dot makes the Guid
            // constructor throw.
            string[] items = path.Split('.');

            JobDocumentPath result = new JobDocumentPath();
            for (int i = 0; i < items.Length; i++)
            {
                result.Add(new Guid(items[i]));
            }

            return result;
        }
    }
}
