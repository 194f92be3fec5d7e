using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Brareza.Common.Threading
{
    // One queued request: a WaitCallback with its state, or a delegate with its arguments
    // (BeginInvoke), run under the captured execution context when there is one.
    public class UserWorkItem : IAsyncResult
    {
        private readonly WaitCallback _callback;
        private readonly Delegate _method;
        private readonly object[] _args;
        private readonly AsyncCallback _asyncCallback;
        private readonly object _state;
        private readonly ExecutionContext _context;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private volatile bool _isCompleted;
        private object _result;
        private Exception _exception;

        public UserWorkItem(WaitCallback callback, object state, ExecutionContext context)
        {
            _callback = callback;
            _state = state;
            _context = context;
        }

        public UserWorkItem(Delegate method, object[] args, AsyncCallback asyncCallback, object state, ExecutionContext context)
        {
            _method = method;
            _args = args;
            _asyncCallback = asyncCallback;
            _state = state;
            _context = context;
        }

        public object AsyncState
        {
            get { return _state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public void Execute()
        {
            try
            {
                if (_context == null)
                    Run(null);
                else
                    ExecutionContext.Run(_context, Run, null);
            }
            catch (Exception ex)
            {
                _exception = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            }
            Complete();
        }

        public void Cancel(Exception reason)
        {
            _exception = reason;
            Complete();
        }

        public object GetResult()
        {
            _done.WaitOne();
            if (_exception != null)
                ExceptionDispatchInfo.Capture(_exception).Throw();
            return _result;
        }

        private void Run(object ignored)
        {
            if (_method != null)
                _result = _method.DynamicInvoke(_args);
            else
                _callback(_state);
        }

        private void Complete()
        {
            _isCompleted = true;
            _done.Set();
            if (_asyncCallback != null)
                _asyncCallback(this);
        }
    }
}
