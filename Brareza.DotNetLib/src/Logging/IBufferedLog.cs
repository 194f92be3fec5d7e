using System;
using System.Runtime.InteropServices;

namespace Brareza.DotNetLib.Logging
{
    /// <summary>
    /// Simple interface to abstract buffered logging: gives a possibility to keep several
    /// lines in buffer and than issue only one call for logging buffered strings.
    /// </summary>
    [Guid("80038B18-44AD-4ff7-B60F-664A04B06AC4")]
    public interface IBufferedLog : IDisposable
    {
        /// <summary>
        /// Determines if level of this buffer is loggable.
        /// </summary>
        int Verbosity { get; }

        /// <summary>
        /// Appender string to the current string.
        /// </summary>
        /// <param name="severity"></param>
        /// <param name="line"></param>
        void AppendLine(int severity, string line);
    }
}
