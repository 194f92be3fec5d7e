/*
 * Extension helpers that classify exceptions while keeping the chain intact, plus the exception
 * type that signals application shutdown. Fatal checks walk the whole InnerException chain.
 * Shutdown checks look only at the exception and its direct inner exception.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{

    internal static class SellarixExceptionExtensions
    {
        /// <summary>
        /// Returns the first exception in the chain that implements IFatalSellarixException, or
        /// null when none does or when e is null. For example, a wrapper whose InnerException is
        /// fatal yields that inner exception.
        /// </summary>
        public static Exception FirstFatalException(this Exception e)
        {
            for (Exception ex = e; ex != null; ex = ex.InnerException)
                if (ex is IFatalSellarixException)
                    return ex;

            return null;
        }

        public static string ExceptionMessage(this Exception e)
        {
            return Logging.SellarixLog.ExceptionMessage(e);
        }

        public static bool IsFataltException(this Exception e)
        {
            return FirstFatalException(e) != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static bool IsShutdownException(this Exception e)
        {
            // A Win32Exception with native error code 1115 counts as shutdown only at the top
            // level or one level down. The same exception nested two levels deep returns false.
            return e != null && (e is SellarixShutdownException || (e is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)e).NativeErrorCode == 1115) || (e.InnerException is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)e.InnerException).NativeErrorCode == 1115));
        }
    }

    [Guid("E0D2D3BB-D28E-4c5d-9735-EE65AF3BD068")]
    public class SellarixShutdownException : ThreadInterruptedException
    {
        public SellarixShutdownException()
            : base("Application shutdown")
        {
        }

        public SellarixShutdownException(Exception inner)
            : base("Application shutdown", inner)
        {
        }
    }
}
