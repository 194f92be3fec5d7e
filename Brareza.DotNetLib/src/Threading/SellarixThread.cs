using System;
using System.Threading;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// This class is an Abstract Base Class for threads in the Agent.  It handles the initialization and 
    /// execution of the thread but requires the derived classes to implement the actual OnExecute method.
    /// This class also provides an OnStopThread method for any functionality that the derived classes might 
    /// want to do before the thread exits.  The thread should not exit until the OnStopThread method returns.
    /// A public method called Terminate is also provided to terminate the thread.
    /// </summary>
    public abstract class SellarixThread
    {
        protected Thread m_SystemThread;
        protected ManualResetEvent m_EvtTerminate;
        protected ManualResetEvent m_EvtInitialized;
        protected Exception m_InitializationException;

        #region Abstract Declarations

        protected abstract void OnExecute();

        #endregion Abstract Declarations

        #region Public Properties

        /// <summary>
        /// Encapsulator to the System.Threading.Thread variable
        /// </summary>
        public Thread SystemThread
        {
            get { return m_SystemThread; }
            set { m_SystemThread = value; }
        }

        #endregion Public Properties

        #region Virtual Methods

        protected virtual void OnInitThread()
        {
        }

        protected virtual void OnStopThread()
        {
        }

        #endregion Virtual Methods

        protected virtual void ThreadProc()
        {
            if (SellarixLog.IsProfile)
            {
                SellarixLog.ReportProfile(
                    "Thread is started: id=" + Thread.CurrentThread.ManagedThreadId +
                            (!string.IsNullOrEmpty(Thread.CurrentThread.Name)
                            ? "; name=" + Thread.CurrentThread.Name
                            : string.Empty));
            }

            try
            {
                try
                {
                    try
                    {
                        OnInitThread();
                    }
                    catch (Exception ex)
                    {
                        m_InitializationException = ex;
                        // Rethrowing skips OnExecute but still runs OnStopThread and the stop
                        // logging below.
                        throw new Exception("Initialization exception occurred.", ex);
                    }
                    finally
                    {
                        // Set in finally so Start never waits the full timeout when OnInitThread
                        // throws; m_InitializationException is assigned before this so Start sees
                        // it after the wait.
                        m_EvtInitialized.Set(); // indicate initialization complete
                    }

                    OnExecute();
                }
                finally
                {
                    // Runs whether OnInitThread or OnExecute threw, so cleanup must tolerate a
                    // partly initialized state.
                    OnStopThread();
                }
            }
            catch (ThreadAbortException)
            {
                // Swallows the abort so the thread ends quietly; the finally below still logs the
                // stop.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                // Shutdown exceptions end the thread without a trace entry.
                if (SellarixExceptionExtensions.IsShutdownException(ex))
                {
                    return; // Exit thread
                }

                if (SellarixLog.IsTrace)
                {
                    SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("An unhandled exception occurred while executing the thread.", ex));
                }
            }
            finally
            {
                if (SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("Thread is stopped: id=" + Thread.CurrentThread.ManagedThreadId + (
                            !string.IsNullOrEmpty(Thread.CurrentThread.Name)
                            ? "; name=" + Thread.CurrentThread.Name
                            : string.Empty)
                        + SellarixPerformance.ShutdownSuffix);
                }
            }
        }

        /// <summary>
        /// Precondition: m_SystemThread and m_EvtInitialized must be created before calling, and
        /// the thread must run ThreadProc or the wait times out.
        /// </summary>
        public void Start()
        {
            // Call the thread to begin execution
            m_SystemThread.Start();

            // Wait for initialization to complete
            const int secs_60 = 1000*60;
            // Start blocks up to 60 seconds (60000 ms) for OnInitThread; on timeout the thread
            // keeps running and the caller gets an exception.
            if (!m_EvtInitialized.WaitOne(secs_60, true))
            {
                throw new Exception(
                    "Unable to wait for the thread to start.  The timeout period has expired and m_EvtInitialized has not been set");
            }
            // Rethrows the initialization failure on the caller's thread, wrapped so the original
            // stays as the inner exception.
            if (null != m_InitializationException)
            {
                throw new Exception("An exception was thrown while the thread was initializing",
                                    m_InitializationException);
            }
        }


        /// <summary>
        /// Only signals m_EvtTerminate; OnExecute must watch that event for the thread to actually
        /// stop.
        /// </summary>
        public void Terminate()
        {
            SafeOps.Set(m_EvtTerminate);
        }
    }
}
