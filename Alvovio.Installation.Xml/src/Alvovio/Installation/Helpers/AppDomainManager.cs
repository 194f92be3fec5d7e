using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Alvovio.Installation.Helpers
{
    /// <summary>
    /// Runs code in one application domain kept for the server's classes, apart from the caller's own.
    /// </summary>
    public static class AppDomainManager
    {
        private static readonly object _sync = new object();
        private static AppDomain _domain;

        /// <summary>
        /// Runs the action in the server's domain; with throwOnError false a failure is logged, not thrown.
        /// </summary>
        public static void ExecuteInAppDomain(Action action, bool throwOnError)
        {
            try
            {
                Run(action);
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                Brareza.Diagnostics.Logging.EventLog.ReportException("Execution in the server's application domain failed.", ex);
            }
        }

        public static T ExecuteInAppDomain<T>(Func<T> func)
        {
            return (T)Run(func);
        }

        private static object Run(Delegate callback)
        {
            Runner runner;
            lock (_sync)
            {
                if (_domain == null)
                    _domain = AppDomain.CreateDomain("Brareza.NS", null, AppDomain.CurrentDomain.SetupInformation);
                runner = (Runner)_domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            }
            try
            {
                return runner.Run(callback);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private class Runner : MarshalByRefObject
        {
            public object Run(Delegate callback)
            {
                return callback.DynamicInvoke();
            }
        }
    }
}
