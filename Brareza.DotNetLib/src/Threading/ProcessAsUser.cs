/*
 * Starts an executable under either a named account or the caller's own identity, optionally
 * capturing its standard output and error through anonymous pipes, and reports its exit. Start
 * first obtains a primary token, logging the user on as a batch job and granting that logon right
 * through LSA if the first logon is refused. It then builds the startup information with pipe ends
 * for the child and calls CreateProcessAsUser. A thread-pool wait then watches the process handle;
 * on exit it waits for any started line readers to reach end of stream, records the exit code and
 * raises Exited. Dispose stops the watch, kills the process if it is still running and releases
 * the streams and the handle.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security;
using System.Threading;
using Brareza.DotNetLib.Logging;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib.Threading {
    /// <summary>
    /// Owns one child process and its handles, output streams and exit state; one instance can be
    /// started only once, and shared state changes under SyncRoot or through volatile flags.
    /// </summary>
    class ProcessAsUser : IDisposable {
        #region Static methods
        #region Constants
        const string LogCategory = nameof(ProcessAsUser);

        /// <summary>
        /// Win32 and LSA values passed to native calls; each name follows the matching Windows SDK
        /// constant.
        /// </summary>
        const uint AccessMaskGenericAllAccess = 0x10000000;
        const int ErrorInsufficientBuffer = 122;
        const uint PolicyCreateAccount = 0x00000010;
        const uint PolicyLookupNames = 0x00000800;
        const string SeBatchLogonName = "SeBatchLogonRight";
        const int ErrorLogonTypeNotGranted = 1385;
        const uint StartupInfoFlagUseShowWindow = 0x00000001;
        const uint StartupInfoFlagUseStdHandles = 0x00000100;
        #endregion



        #region Helper Members
        #region Duplicate token operations
        /// <summary>
        /// Converts the specified token to a primary token.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <returns>Pramary token.</returns>
        static SafeTokenHandle DuplicateUserToken(SafeHandle token) {
            // A primary token is built from an existing token, so a null or invalid input would
            // fail inside the native call with a less direct error.
            if (token == null) {
                throw new ArgumentNullException(nameof(token));
            }

            if (token.IsInvalid) {
                throw new ArgumentException("The handle is invalid.", nameof(token));
            }

            // The security attributes hold no descriptor, so the new token gets a default one; the
            // length must be set before the call.
            var attributes = new NativeMethods.SecurityAttributes() {};

            attributes.Length = Marshal.SizeOf(attributes);

            SafeTokenHandle primaryToken;

            // CreateProcessAsUser needs a primary token, so even an impersonation token is copied
            // as TokenPrimary with full generic access; the Win32Exception picks up the last
            // native error.
            if (!NativeMethods.DuplicateTokenEx(
                token,
                AccessMaskGenericAllAccess,
                ref attributes,
                NativeMethods.SecurityImpersonationLevel.SecurityIdentification,
                NativeMethods.TokenType.TokenPrimary,
                out primaryToken)) {
                    throw new Win32Exception();
            }

            // A reported success with an invalid handle is treated as a failure as well.
            if (primaryToken.IsInvalid) {
                throw new Win32Exception();
            }

            return primaryToken;
        }
        #endregion

        #region SID operations
        static SafeHGlobalHandle GetAccountSid(string userName, string domainName) {
            var account = domainName + "\\" + userName;

            // Both lengths start at zero so the first lookup only reports the sizes it needs.
            int sidLength = 0;
            int infoLength = 0;
            var typeOfAccount = (NativeMethods.SidNameUse) 0;

            // Two-call pattern: with no buffers the lookup is expected to fail with
            // ERROR_INSUFFICIENT_BUFFER and fill in sidLength and infoLength. Any other failure is
            // thrown at once.
            if (!NativeMethods.LookupAccountName(null, account, IntPtr.Zero, ref sidLength, IntPtr.Zero, ref infoLength, ref typeOfAccount)
                && (NativeMethods.GetLastError() != ErrorInsufficientBuffer)) {
                    throw new Win32Exception();
            }

            // The SID buffer is released only on failure, because on success it becomes the return
            // value.
            var sidHandle = SafeHGlobalHandle.AllocHGlobal(sidLength);

            try {
                // The second buffer receives the referenced domain name, which is not needed
                // afterwards and is freed in every case.
                var infoHandle = SafeHGlobalHandle.AllocHGlobal(infoLength);

                try {
                    // Second call with buffers of the reported sizes; the lengths are passed by
                    // ref again and may be updated.
                    if (!NativeMethods.LookupAccountName(null, account, sidHandle.DangerousGetHandle(), ref sidLength, infoHandle.DangerousGetHandle(), ref infoLength, ref typeOfAccount)) {
                        throw new Win32Exception();
                    }
                }
                finally {
                    // A local copy is passed by ref, so the dispose helper can only change the
                    // local variable, never infoHandle.
                    var h = infoHandle;

                    SafeOps.SafeDispose(ref h);
                }
            }
            catch {
                // Frees the SID only when the lookup failed, then rethrows the original exception.
                var h = sidHandle;

                SafeOps.SafeDispose(ref h);

                throw;
            }

            return sidHandle;
        }
        #endregion

        #region LSA Policy operations
        /// <summary>
        /// Opens the local LSA policy, since a zero system name means this machine, with only the
        /// create-account and lookup-names rights, which is what the account-rights grant below
        /// uses. The caller owns the handle.
        /// </summary>
        static SafeLsaPolicyHandle GetLocalLsaPolicyAllAccess() {
            var attributes = new NativeMethods.LsaObjectAttributes() { };

            SafeLsaPolicyHandle handle = null;

            try {
                // The object attributes are left zeroed, as LsaOpenPolicy requires.
                var ntsResult = NativeMethods.LsaOpenPolicy(
                    IntPtr.Zero,
                    attributes,
                    PolicyCreateAccount | PolicyLookupNames,
                    out handle);

                // Handle validity is checked before the status, so a failed open that returns an
                // invalid handle surfaces as this generic exception rather than as a
                // Win32Exception.
                if (handle.IsInvalid) {
                    throw new Exception("The LSA policy handle is invalid.");
                }

                // LSA calls return an NTSTATUS; it is converted to a Win32 code so Win32Exception
                // can supply a readable message, and zero means success.
                var winErrorCode = NativeMethods.LsaNtStatusToWinError(ntsResult);

                if (winErrorCode != 0) {
                    throw new Win32Exception(winErrorCode);
                }

                return handle;
            }
            catch {
                var h = handle;

                SafeOps.SafeDispose(ref h);
                
                throw;
            }
        }


        /// <summary>
        /// Grants SeBatchLogonRight to the account in the local security policy. The change lasts
        /// on the machine beyond this process. Resources are acquired SID, then policy, then
        /// string, and the nested finally blocks release them in reverse order.
        /// </summary>
        static void AddBatchLogonPriveledgeToUser(string userName, string domainName) {
            var sidHandle = GetAccountSid(userName, domainName);

            try {
                var policyHandle = GetLocalLsaPolicyAllAccess();

                try {
                    // The privilege name must be in unmanaged UTF-16 memory because
                    // LSA_UNICODE_STRING points at a raw buffer.
                    var privilegeHandle = SafeHGlobalHandle.StringToHGlobalUni(SeBatchLogonName);

                    // LSA string lengths are in bytes; Length leaves out the terminator and
                    // MaxLength includes it. For the 17-character "SeBatchLogonRight" this gives
                    // Length 34 and MaxLength 36.
                    var lsaPrivilege = new NativeMethods.LsaUnicodeString {
                            Length = (ushort) (SeBatchLogonName.Length*sizeof(char)),
                            MaxLength = (ushort) ((SeBatchLogonName.Length + 1)*sizeof(char)),
                            Buffer = privilegeHandle.DangerousGetHandle()
                        };

                    // One right is passed, so the count argument is 1 and must match the array
                    // length.
                    try {
                        var ntsResult = NativeMethods.LsaAddAccountRights(
                            policyHandle,
                            sidHandle,
                            new[] {lsaPrivilege},
                            1);

                        var winErrorCode = NativeMethods.LsaNtStatusToWinError(ntsResult);

                        if (winErrorCode != 0) {
                            throw new Win32Exception(winErrorCode);
                        }
                    }
                    finally {
                        // The string buffer stays alive until after LsaAddAccountRights returns,
                        // because lsaPrivilege only holds its raw address.
                        var h = privilegeHandle;

                        SafeOps.SafeDispose(ref h);
                    }
                }
                finally {
                    var h = policyHandle;

                    SafeOps.SafeDispose(ref h);
                }
            }
            finally {
                var h = sidHandle;

                SafeOps.SafeDispose(ref h);
            }
        }
        #endregion

        /// <summary>
        /// Logs the user on with the batch logon type and returns a token the caller must dispose.
        /// If Windows refuses because the account lacks the batch logon right, the right is granted
        /// and the logon is tried exactly once more.
        /// </summary>
        SafeTokenHandle LogonUserAsBatchJob(string userName, string domainName, SecureString password) {
            // The password is copied into unmanaged memory only for the duration of the logon
            // calls and released in the finally block whatever the outcome.
            var protectedPassword = SafeSecureStringToCoTaskMemUnicodeHandle.SecureStringToCoTaskMemUnicode(password);

            try {
                SafeTokenHandle token = null;

                try {
                    // Returns true on success; on failure the last Win32 error decides whether a
                    // retry is worth making.
                    if (NativeMethods.LogonUser(
                        userName,
                        domainName,
                        protectedPassword.DangerousGetHandle(),
                        NativeMethods.LogonType.Logon32LogonBatch,
                        NativeMethods.LogonProvider.Logon32ProviderDefault,
                        out token))
                    {
                        // A true result with an invalid handle still counts as a failure.
                        if (token.IsInvalid) {
                            throw new Win32Exception();
                        }

                        // We're done
                        return token;
                    }

                    // Probably the user doesn't have the permission. Attempt to set it.
                    if (NativeMethods.GetLastError() != ErrorLogonTypeNotGranted) {
                        throw BuildLogonException(userName, domainName);
                    }

                    // Requires the caller to be able to change the local LSA policy; otherwise
                    // this throws and the logon is not retried.
                    AddBatchLogonPriveledgeToUser(userName, domainName);

                    // The retry uses the same password buffer, which is still allocated at this
                    // point.
                    if (!NativeMethods.LogonUser(
                        userName,
                        domainName,
                        protectedPassword.DangerousGetHandle(),
                        NativeMethods.LogonType.Logon32LogonBatch,
                        NativeMethods.LogonProvider.Logon32ProviderDefault,
                        out token))
                    {
                        throw BuildLogonException(userName, domainName);
                    }

                    if (token.IsInvalid) {
                        throw new Win32Exception();
                    }

                    return token;
                }
                catch {
                    // On any failure a token obtained from one of the two logon calls is released
                    // before rethrowing; on success ownership passes to the caller.
                    var h = token;

                    SafeOps.SafeDispose(ref h);

                    throw;
                }
            }
            finally {
                // A local copy is used so the ref dispose cannot touch protectedPassword itself.
                var h = protectedPassword;

                SafeOps.SafeDispose(ref h);
            }
        }

        /// <summary>
        /// Must run right after the failing native call, because it reads the thread's last Win32
        /// error and any native call in between could overwrite it.
        /// </summary>
        Exception BuildLogonException(string userName, string domainName) {
            // The code is kept both in the message text and in the inner Win32Exception, whose
            // Message gives the system description.
            var errCode = Marshal.GetLastWin32Error();
            var ex = new Win32Exception(errCode);

            return new Exception("Failed to logon as user \"" + domainName + "\\" + userName + "\"." +
                "LastError=" + errCode + "(" + ex.Message + ").", ex);
        }
        #endregion
        #endregion



        /// <summary>
        /// Gets the user token for the specified user.
        /// </summary>
        /// <returns>Token handle or null.</returns>
        internal SafeTokenHandle GetSpecifiedUserToken() {
            // An empty or null user name means the process runs under the caller's identity, and
            // null is returned so Start takes its own-token path.
            if (!string.IsNullOrEmpty(StartParameters.UserName)) {
                // The logon token is only an intermediate step and is always disposed, whether
                // duplication succeeds or throws.
                SafeTokenHandle originToken = null;
                SafeTokenHandle duplicateToken;

                // If either call throws, the exception leaves the method after the finally block,
                // so duplicateToken is returned only when it was assigned.
                try {
                    originToken = LogonUserAsBatchJob(StartParameters.UserName, StartParameters.Domain, StartParameters.Password);
                    duplicateToken = DuplicateUserToken(originToken);
                }
                finally {
                    var h = originToken;

                    SafeOps.SafeDispose(ref h);
                }

                // The caller owns the returned primary token; Start disposes it after the process
                // is created.
                return duplicateToken;
            }

            // Null is a normal result here, not an error.
            return null;
        }


        /// <summary>
        /// Creates an anonymous pipe whose child end stays inheritable in writePipe, and returns in
        /// readPipe a non-inheritable duplicate of the other end. Following the Win32 order of read
        /// end then write end, parentInputs false, the only value GetStartupInfo passes, makes pipe
        /// the read end.
        /// </summary>
        void CreatePipe(out SafeFileHandle readPipe, out SafeFileHandle writePipe, bool parentInputs) {
            // InheritHandle is true so the end given to the child can be inherited through
            // CreateProcessAsUser, which Start calls with inheritance enabled.
            var attributes = new NativeMethods.SecurityAttributes() {InheritHandle = true};
            SafeFileHandle pipe = null;

            // Buffer size 0 lets the system choose the pipe's buffer size.
            var result = parentInputs
                ? NativeMethods.CreatePipe(out writePipe, out pipe, attributes, 0)
                : NativeMethods.CreatePipe(out pipe, out writePipe, attributes, 0);

            try {
                // All three are checked together so a partial result is reported as the last Win32
                // error.
                if (!result || writePipe.IsInvalid || pipe.IsInvalid) {
                    throw new Win32Exception();
                }

                // GetCurrentProcess returns a pseudo-handle that needs no closing; HandleRef keeps
                // this object reachable during the call.
                var proc = NativeMethods.GetCurrentProcess();

                // Duplicates the parent's end with inheritance turned off and the same access, so
                // the child never receives a copy of the end the parent reads.
                if (!NativeMethods.DuplicateHandle(
                    new HandleRef(this, proc),
                    pipe,
                    new HandleRef(this, proc),
                    out readPipe,
                    0,
                    false,
                    NativeMethods.DuplicateOptions.DuplicateSameAccess))
                {
                    throw new Win32Exception();
                }

                // The duplicate is checked separately because DuplicateHandle can report success
                // and still leave an unusable handle.
                if (readPipe.IsInvalid) {
                    throw new Win32Exception();
                }
            }
            finally {
                // The inheritable original of the parent's end is closed in every case; only the
                // non-inheritable duplicate in readPipe survives.
                var h = pipe;

                SafeOps.SafeDispose(ref h);
            }
        }

        /// <summary>
        /// Lock object for the process management.
        /// </summary>
        readonly object _syncRoot = new object();
        /// <summary>
        /// Guards process association, the exit watch and exit-state changes; the same lock is
        /// taken from thread-pool callbacks.
        /// </summary>
        object SyncRoot { get { return _syncRoot; } }

        #region Process start information
        /// <summary>
        /// Set only after the process and its streams are ready; null means no process is
        /// associated, and Start, EnsureAssociated and the exit logic test it.
        /// </summary>
        ProcessAsUserSafeHandle _processHandle;

        /// <summary>
        /// Holds -1 until a process is created; Start sets it right after creation, before the
        /// remaining setup can fail.
        /// </summary>
        private int _pid = -1;
        internal int PID { get { return _pid; } }

        /// <summary>
        /// Created with the instance, so StartParameters is never null and callers fill it in
        /// before Start.
        /// </summary>
        readonly ProcessAsUserStartParameters _startParameters = new ProcessAsUserStartParameters();
        internal ProcessAsUserStartParameters StartParameters { get { return _startParameters; } }

        /// <summary>
        /// Free text used by ToString; it may be null.
        /// </summary>
        internal string ProccessInfo { get; set; }

        /// <summary>
        /// Without ProccessInfo only the start parameters are shown; with it both appear on
        /// separate lines.
        /// </summary>
        public override string ToString() {
            if (string.IsNullOrEmpty(ProccessInfo)) {
                return _startParameters.ToString();
            }

            // The builder comes from StringBuilderCache and is returned there by the using block
            // after its text has been taken.
            using (var builder = StringBuilderCache.Get(1024)) {
                builder.AppendLine(ProccessInfo);
                builder.AppendLine(_startParameters.ToString());

                return builder.ToString();
            }
        }

        /// <summary>
        /// The short form returns ProccessInfo as is, which can be null or empty.
        /// </summary>
        public string ToString(bool shortly) {
            if (shortly) {
                return ProccessInfo;
            }

            return ToString();
        }

        /// <summary>
        /// Builds the STARTUPINFO for the child; any pipe ends it creates are owned handles that
        /// Start disposes once the process exists.
        /// </summary>
        NativeMethods.StartupInfo GetStartupInfo() {
            var startupInfo = new NativeMethods.StartupInfo() { };

            // The show-window flag tells Windows to use wShowWindow; without it the style would be
            // ignored.
            if (!StartParameters.CreateNoWindow) {
                startupInfo.dwFlags |= StartupInfoFlagUseShowWindow;
                startupInfo.wShowWindow = StartParameters.ShowWindowStyle;
            }

            // With no redirection all three handles stay zero and the std-handles flag is not set,
            // so the child uses its normal console handles.
            if (!StartParameters.RedirectStandardError && !StartParameters.RedirectStandardOutput) {
                startupInfo.hStdInput = new SafeFileHandle(IntPtr.Zero, false);
                startupInfo.hStdOutput = new SafeFileHandle(IntPtr.Zero, false);
                startupInfo.hStdError = new SafeFileHandle(IntPtr.Zero, false);

                return startupInfo;
            }

            // Once this flag is set all three handles are used, so stdin, which is never
            // redirected here, is filled with the parent's own standard input.
            startupInfo.dwFlags |= StartupInfoFlagUseStdHandles;
            // ownsHandle is false, so disposing these wrappers later never closes the parent's own
            // standard handles.
            startupInfo.hStdInput = new SafeFileHandle(NativeMethods.GetStdHandle(NativeMethods.StdHandleType.Input), false);

            // The parent keeps the read end in the field for CreateInputOutputStreams, and the
            // child receives the write end through the startup information.
            if (StartParameters.RedirectStandardOutput) {
                CreatePipe(out _standardOutputReadPipeHandle, out startupInfo.hStdOutput, false);

                // Makes sure the parent's read end is not inherited and the child's write end is.
                // The parent's copy of the write end is closed after creation so that the reader
                // sees end of stream once the child exits.
                NativeMethods.SetHandleInformation(
                    _standardOutputReadPipeHandle.DangerousGetHandle(),
                    NativeMethods.HandleFlags.Inherit,
                    NativeMethods.HandleFlags.None);

                NativeMethods.SetHandleInformation(
                    startupInfo.hStdOutput.DangerousGetHandle(),
                    NativeMethods.HandleFlags.Inherit,
                    NativeMethods.HandleFlags.Inherit);
            }
            else {
                // Without output redirection the child shares the parent's standard output.
                startupInfo.hStdOutput = new SafeFileHandle(NativeMethods.GetStdHandle(NativeMethods.StdHandleType.Output), false);
            }

            // Standard error follows the same pipe pattern as standard output, with its own
            // read-end field.
            if (StartParameters.RedirectStandardError) {
                CreatePipe(out _standardErrorReadPipeHandle, out startupInfo.hStdError, false);
                NativeMethods.SetHandleInformation(_standardErrorReadPipeHandle.DangerousGetHandle(), NativeMethods.HandleFlags.Inherit, NativeMethods.HandleFlags.None);
                NativeMethods.SetHandleInformation(startupInfo.hStdError.DangerousGetHandle(), NativeMethods.HandleFlags.Inherit, NativeMethods.HandleFlags.Inherit);
            }
            else {
                startupInfo.hStdError = new SafeFileHandle(NativeMethods.GetStdHandle(NativeMethods.StdHandleType.Error), false);
            }

            return startupInfo;
        }
        #endregion

        #region Input/Output redirect
        /// <summary>
        /// Read ends of the pipes, assigned in GetStartupInfo and wrapped into streams by
        /// CreateInputOutputStreams.
        /// </summary>
        Microsoft.Win32.SafeHandles.SafeFileHandle _standardOutputReadPipeHandle;
        Microsoft.Win32.SafeHandles.SafeFileHandle _standardErrorReadPipeHandle;
        /// <summary>
        /// Synchronous readers over the read ends; the async line readers below take their
        /// BaseStream and CurrentEncoding.
        /// </summary>
        StreamReader _standardOutput;
        StreamReader _standardError;
        /// <summary>
        /// Non-null only after BeginOutputReadLine or BeginErrorReadLine, and WaitUntilEOF waits
        /// only on these.
        /// </summary>
        AsyncStreamLineReader _asyncOutput;
        AsyncStreamLineReader _asyncError;

        /// <summary>
        /// Must run after GetStartupInfo has filled the read-end fields and before _processHandle
        /// is published, so any caller that sees the process also sees the streams.
        /// </summary>
        void CreateInputOutputStreams() {

            if (StartParameters.RedirectStandardOutput) {
                // An explicit encoding wins; otherwise the console's output encoding is used, and
                // a byte order mark in the stream can still override either one.
                var encoding = StartParameters.StandardOutputEncoding ?? Console.OutputEncoding;

                // The FileStream is opened synchronously with a 4096-byte buffer, matching the
                // reader's buffer size.
                _standardOutput = new StreamReader(
                    new FileStream(_standardOutputReadPipeHandle, FileAccess.Read, 4096, false),
                    encoding,
                    true,
                    4096);
            }

            if (StartParameters.RedirectStandardError) {
                var encoding = StartParameters.StandardErrorEncoding ?? Console.OutputEncoding;

                _standardError = new StreamReader(
                    new FileStream(_standardErrorReadPipeHandle, FileAccess.Read, 4096, false),
                    encoding,
                    true,
                    4096);
            }
        }
        #endregion



        #region Process operations
        /// <summary>
        /// Creates the process, wires its output and starts exit monitoring. It throws if the
        /// instance is disposed, already started or has no file name, and every failure is logged
        /// and rethrown.
        /// </summary>
        internal void Start() {
            if (IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_processHandle != null) {
                throw new Exception("The process is already associated with this object.");
            }

            if (string.IsNullOrEmpty(StartParameters.FileName)) {
                throw new ArgumentException("An executable file name is not specified.");
            }

            // The check before the lock is a quick rejection; the check inside it decides when two
            // threads race to start.
            try {
                // Do not block different threads here in using for a long time.
                lock (SyncRoot) {
                    // Repeated under the lock so only one thread can associate a process.
                    if (_processHandle != null) {
                        throw new Exception("The process is already associated with this object.");
                    }

                    // Get token handle for the specified user.
                    var token = GetSpecifiedUserToken();

                    // The token is disposed in the finally block after creation; the child keeps
                    // its own reference to it.
                    try {
                        // Prepare process startup parameters.
                        var creationFlags = StartParameters.CreateNoWindow
                            ? NativeMethods.CreationFlags.CreateNoWindow
                            : NativeMethods.CreationFlags.CreateNewConsole;
                        // Default attributes are used for both the process and the thread handle.
                        var processAttributes = new NativeMethods.SecurityAttributes { };
                        // The executable is taken from CommandLine, and the application name
                        // argument is null.
                        var commandLine = StartParameters.CommandLine;
                        // The std handles created here are disposed in the finally block below,
                        // after CreateProcessAsUser has given the child its inherited copies.
                        var startupInfo = GetStartupInfo();

                        try {
                            NativeMethods.ProcessInformation processInfo;

                            // The session of the physical console; the token is moved there so any
                            // window the child shows appears on that desktop.
                            uint sessionId = NativeMethods.WTSGetActiveConsoleSessionId();

                            // A non-null token means a specific user was logged on.
                            if (token != null) {
                                // The result of SetTokenInformation is not checked before
                                // CreateProcessAsUser is called.
                                NativeMethods.SetTokenInformation(token, NativeMethods.TokenInformationClass.TokenSessionId, ref sessionId, (uint)System.Runtime.InteropServices.Marshal.SizeOf(sessionId));
                                // Handle inheritance is true so the inheritable pipe ends reach
                                // the child; the null environment and directory mean the child
                                // takes the parent's.
                                if (!NativeMethods.CreateProcessAsUser(
                                    token,
                                    null,
                                    commandLine,
                                    ref processAttributes,
                                    ref processAttributes,
                                    true,
                                    creationFlags,
                                    IntPtr.Zero,
                                    null,
                                    ref startupInfo,
                                    out processInfo))
                                {
                                    throw new Win32Exception(NativeMethods.GetLastError(), "Failed to create the porcess.");
                                }
                            }
                            else {
                                // With no user name, a primary duplicate of the caller's own token
                                // (an impersonation token while the thread impersonates) is used
                                // in the same way, so the caller's token keeps its session.
                                WindowsIdentity current = WindowsIdentity.GetCurrent();
                                // Starts null so the finally block can dispose it whether or not
                                // duplication succeeded.
                                SafeTokenHandle primaryToken = null;
                                try {
                                    // Throws inside the try so the finally block still runs.
                                    if (current == null) {
                                        throw new Exception("Failed to obtain current user token.");
                                    }
                                    // AccessToken belongs to the identity and is disposed with it;
                                    // only the duplicate is used for creation.
                                    primaryToken = DuplicateUserToken(current.AccessToken);
                                    NativeMethods.SetTokenInformation(primaryToken, NativeMethods.TokenInformationClass.TokenSessionId, ref sessionId, (uint)System.Runtime.InteropServices.Marshal.SizeOf(sessionId));
                                    if (!NativeMethods.CreateProcessAsUser(
                                        primaryToken,
                                        null,
                                        commandLine,
                                        ref processAttributes,
                                        ref processAttributes,
                                        true,
                                        creationFlags,
                                        IntPtr.Zero,
                                        null,
                                        ref startupInfo,
                                        out processInfo)) {
                                        throw new Win32Exception(NativeMethods.GetLastError(), "Failed to create the porcess.");
                                    }

                                }
                                finally {
                                    // The identity and the duplicated token are released whether
                                    // creation succeeded or not.
                                    if (current != null)
                                        ((IDisposable)current).Dispose();
                                    SafeOps.SafeDispose(ref primaryToken);
                                }
                            }

                            // The PID is kept even if a later step of setup fails.
                            _pid = processInfo.dwProcessId;

                            // Both handles start null so the catch and finally blocks can dispose
                            // whatever was wrapped.
                            ProcessAsUserSafeHandle processHandle = null;
                            SafeThreadHandle threadHandle = null;

                            try {
                                // Wraps the raw handles from PROCESS_INFORMATION right away so
                                // they are released on any later exception.
                                processHandle = new ProcessAsUserSafeHandle(processInfo.hProcess);

                                if (processHandle.IsInvalid) {
                                    throw new Win32Exception("The process handle is invalid.");
                                }

                                // The thread handle is not needed after a check, and the finally
                                // block always closes it.
                                threadHandle = new SafeThreadHandle(processInfo.hThread);

                                if (threadHandle.IsInvalid) {
                                    throw new Win32Exception("The thread handle is invalid.");
                                }

                                // Retrieve input/output.
                                CreateInputOutputStreams();

                                // A full fence so the stream fields written above are visible
                                // before _processHandle, which other threads test, is set.
                                Thread.MemoryBarrier();

                                // Mark the process as associated only if everything is right.
                                _processHandle = processHandle;

                                // Tracing happens only when thread-pool logging is enabled and the
                                // log is at trace level.
                                if ((LogHelper.ThreadPooling > 0) && SellarixLog.IsTrace) {
                                    using (var user = WindowsIdentity.GetCurrent()) {
                                        SellarixLog.ReportTraceWithSource(LogCategory, "Started the system process " + this.NamePID() + 
                                            ", current user='" + (user != null ? user.Name : "<unknown>") + "' for:\r\n" + ToString());
                                    }
                                }

                                // Since it's more optimal to perform processes monitoring
                                // than handling threads loop ourselves.
                                WatchForExit();
                            }
                            catch {
                                // On failure the process handle is closed and the field is reset
                                // so the object does not look associated; the child process itself
                                // is not terminated.
                                var h1 = processHandle;

                                SafeOps.SafeDispose(ref h1);

                                // Covers the case where _processHandle was already published
                                // before a later step, such as WatchForExit, threw.
                                SafeOps.SafeDispose(ref _processHandle);

                                throw;
                            }
                            finally {
                                // Closed on success and on failure alike.
                                var h = threadHandle;

                                SafeOps.SafeDispose(ref h);
                            }
                        }
                        finally {
                            // Disposing the owned pipe write ends closes the parent's copies, so
                            // only the child holds them; the wrappers around the parent's standard
                            // handles do not own those handles.
                            var h = startupInfo;

                            // The ref goes to fields of the local copy h, not of startupInfo.
                            SafeOps.SafeDispose(ref h.hStdInput);
                            SafeOps.SafeDispose(ref h.hStdOutput);
                            SafeOps.SafeDispose(ref h.hStdError);
                        }
                    }
                    finally {
                        // The primary token is released once creation is finished or has failed.
                        var h = token;

                        SafeOps.SafeDispose(ref h);
                    }
                }
            }
            catch (Exception ex) {
                // Logs with the current description and rethrows the original exception unchanged.
                SellarixLog.ReportExceptionWithSource(LogCategory, ex, "Failed to start the system process " + this.NamePID() + " for:\r\n" + ToString());
                throw;
            }
        }

        #region Process exit-related (watching)
        /// <summary>
        /// Volatile so the unlocked fast check in StopWatchForExit sees changes made by other
        /// threads.
        /// </summary>
        volatile bool _watchingForExit;
        /// <summary>
        /// The handle the thread pool waits on; it is disposed when watching stops.
        /// </summary>
        WaitHandle _exitWaitHandle;
        /// <summary>
        /// Kept so the registration can be cancelled in StopWatchForExit.
        /// </summary>
        RegisteredWaitHandle _registeredWaitHandle;

        /// <summary>
        /// Registers a one-shot thread-pool wait with no timeout on the process handle;
        /// CompletionCallback runs when the process exits.
        /// </summary>
        void WatchForExit() {
            if (_watchingForExit) {
                throw new Exception("The process watching for exit, assigned to this object, is already started.");
            }

            // The flag is set before registering, so StopWatchForExit can find the registration.
            _watchingForExit = true;
            _exitWaitHandle = new ProcessAsUserWaitHandle(_processHandle);
            // executeOnlyOnce is true, so the callback runs at most once per registration.
            _registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(_exitWaitHandle,
                new WaitOrTimerCallback(CompletionCallback), null, -1, true);
        }

        /// <summary>
        /// Runs on a pool thread, so every exception is logged and none is rethrown.
        /// </summary>
        void CompletionCallback(object context, bool wasSignaled) {
            try {
                // Cancels the registration and disposes the wait handle before waiting on the
                // output.
                StopWatchForExit();

                // Only after the process is exited.
                if (!IsDisposed) {
                    // Waits for the started line readers to reach end of stream, so every output
                    // line is delivered before Exited is raised.
                    WaitUntilEOF();
                }

                // Reads the exit code and raises Exited, unless another path set the exit state
                // first.
                SetExited(true);

                // The counters count only lines that reached a subscriber.
                if ((LogHelper.ThreadPooling > 0) && SellarixLog.IsTrace) {
                    SellarixLog.ReportTraceWithSource(LogCategory, "Completed the system process " + this.NamePID() +
                        " output reading: " + 
                        "output data length=" + _standardOutputDataReadChars + "; " + 
                        "output errors length=" + _standardOutputErrorReadChars);
                }
            }
            catch (Exception ex) {
                // Logged without rethrowing; the pool thread should not end with an unhandled
                // exception.
                SellarixLog.ReportExceptionWithSource(LogCategory, ex, "Failed to complete the system process " + this.NamePID());
            }
        }

        /// <summary>
        /// Only readers started with BeginOutputReadLine or BeginErrorReadLine are waited on;
        /// without them this returns at once.
        /// </summary>
        void WaitUntilEOF() {
            if (_asyncOutput != null) {
                _asyncOutput.WaitUtilEOF();
            }

            if (_asyncError != null) {
                _asyncError.WaitUtilEOF();
            }
        }

        /// <summary>
        /// Idempotent: the unlocked check is a fast path and the locked check settles races between
        /// the callback, WaitForExit and Dispose.
        /// </summary>
        void StopWatchForExit() {
            if (!_watchingForExit) {
                return;
            }

            // Shares the lock with Start and SetExited.
            lock (SyncRoot) {
                if (!_watchingForExit) {
                    return;
                }

                // Cleared first so a concurrent caller returns without unregistering twice.
                _watchingForExit = false;

                // Unregister is given no wait object, so it does not wait for a running callback,
                // and its exceptions are ignored.
                try {
                    if (_registeredWaitHandle != null) {
                        _registeredWaitHandle.Unregister(null);
                    }
                }
                catch {}

                // Disposes the wait handle and passes the field by ref.
                SafeOps.SafeDispose(ref _exitWaitHandle);
            }
        }

        /// <summary>
        /// Waits up to the given milliseconds, where -1 means no timeout, and returns true once the
        /// process has exited and its started output readers are drained. It throws if disposed or
        /// never started.
        /// </summary>
        internal bool WaitForExit(int milliseconds) {
            if (IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }

            EnsureAssociated();

            // Fast path when the callback or an earlier wait has already finished.
            if (_exited) {
                return true;
            }

            // With an invalid handle there is nothing to wait on, so the process counts as exited
            // and the exit code is left unread.
            if (_processHandle.IsInvalid) {
                StopWatchForExit();

                SetExited(false);
            }
            else {
                // A separate wait handle is used because the registered one may already have been
                // disposed by StopWatchForExit.
                using (var waitHandle = new ProcessAsUserWaitHandle(_processHandle)) {
                    // On a timeout nothing changes and the method returns false, unless the
                    // callback finished the exit in the meantime.
                    if (waitHandle.WaitOne(milliseconds, false)) {
                        // Because another thread may has already cleaned _exitWaitHandle.
                        StopWatchForExit();

                        // Only after the process is exited.
                        WaitUntilEOF();

                        // Runs the same completion steps as CompletionCallback.
                        SetExited(true);
                    }
                }
            }

            return _exited; // Since _standardOutput.Peek() isn't reliable.
        }

        /// <summary>
        /// Marks the process as exited once, reads the exit code when updateExitCode is true and
        /// raises Exited outside the lock. When updateExitCode is false, the stored exit code stays
        /// 0.
        /// </summary>
        void SetExited(bool updateExitCode = true) {
            if (_exited) {
                return;
            }

            // The second check under the lock lets exactly one caller record the exit.
            lock (SyncRoot) {
                if (_exited) {
                    return;
                }

                // Set before the exit code is read, so a concurrent caller returns at once.
                _exited = true;

                // Used when the handle is invalid and querying it would be pointless.
                if (!updateExitCode) {
                    return;
                }

                // The value GetExitCodeProcess writes is stored without checking the call's
                // result.
                try {
                    int code;

                    NativeMethods.GetExitCodeProcess(_processHandle, out code);

                    _exitCode = code;
                }
                catch {
                    // -1 marks an exit code that could not be read.
                    _exitCode = -1;
                }
            }

            // Dispose sets the disposed flag before calling here, so disposal records the exit but
            // never raises Exited.
            if (IsDisposed) {
                return;
            }

            // Subscriber exceptions are swallowed so they cannot break the pool callback or a
            // waiting caller.
            try {
                if (_exitedHandler != null) {
                    _exitedHandler(this, EventArgs.Empty);
                }
            }
            catch {}
        }
        #endregion

        #region Input/Output async

        /// <summary>
        /// Backing delegate for OutputDataReceived, changed only by the compare-exchange loops
        /// below.
        /// </summary>
        ProcessAsUserOutputDataReceivedEventHandler _outputDataReceived;

        /// <summary>
        /// Lock-free subscription: it builds the combined delegate, swaps it in only if the field
        /// still holds the value read, and otherwise retries with the fresh value.
        /// </summary>
        public event ProcessAsUserOutputDataReceivedEventHandler OutputDataReceived {
            add {
                // Each pass rereads the field, so no subscription is lost when two threads
                // subscribe at once.
                while (true) {
                    var oldValue = _outputDataReceived;
                    var newValue = (ProcessAsUserOutputDataReceivedEventHandler) Delegate.Combine(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _outputDataReceived, newValue, oldValue);

                    // CompareExchange returns the earlier value, so equality means the swap took
                    // effect.
                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
            remove {
                while (true) {
                    var oldValue = _outputDataReceived;
                    var newValue = (ProcessAsUserOutputDataReceivedEventHandler) Delegate.Remove(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _outputDataReceived, newValue, oldValue);

                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts line-by-line reading of redirected standard output; it needs
        /// RedirectStandardOutput and a started process, and may be called only once.
        /// </summary>
        public void BeginOutputReadLine() {
            if (IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }

            // _standardOutput is created only by Start with redirection enabled, so null covers
            // both missing conditions.
            if (_standardOutput == null) {
                throw new Exception("Failed to begin the process output reading. Ensure that redirection for output is enabled.");
            }

            // A second reader on the same stream would split the lines, so repeat calls throw.
            if (_asyncOutput != null) {
                throw new Exception("The process output reading has been already started.");
            }

            // Reads the underlying pipe stream with the encoding the reader settled on, and
            // delivers each line to OutputReadLineCompleted.
            _asyncOutput = new AsyncStreamLineReader(_standardOutput.BaseStream, _standardOutput.CurrentEncoding,
                OutputReadLineCompleted);

            _asyncOutput.BeginRead();

            // Traced only at a higher pooling level than the start and finish messages.
            if ((LogHelper.ThreadPooling > 1) && SellarixLog.IsTrace) {
                SellarixLog.ReportTraceWithSource(LogCategory, "Started the sysem proccess " + this.NamePID() + 
                    " output data reading");
            }
        }

        /// <summary>
        /// Lines that arrive while nobody is subscribed are dropped and not counted.
        /// </summary>
        void OutputReadLineCompleted(string data) {
            if (_outputDataReceived != null) {
                // Counts characters, not bytes; CompletionCallback reports the total.
                _standardOutputDataReadChars += data.Length;

                _outputDataReceived(this, new ProcessAsUserOutputDataReceivedEventArgs(data));
            }
        }

        /// <summary>
        /// Backing delegate for ErrorDataReceived, changed with the same compare-exchange pattern
        /// as the output event.
        /// </summary>
        ProcessAsUserOutputDataReceivedEventHandler _errorDataReceived;

        /// <summary>
        /// Same lock-free subscription loop as OutputDataReceived.
        /// </summary>
        public event ProcessAsUserOutputDataReceivedEventHandler ErrorDataReceived {
            add {
                while (true) {
                    var oldValue = _errorDataReceived;
                    var newValue = (ProcessAsUserOutputDataReceivedEventHandler) Delegate.Combine(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _errorDataReceived, newValue, oldValue);

                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
            remove {
                while (true) {
                    var oldValue = _errorDataReceived;
                    var newValue = (ProcessAsUserOutputDataReceivedEventHandler) Delegate.Remove(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _errorDataReceived, newValue, oldValue);

                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors BeginOutputReadLine for standard error, with the same preconditions and
        /// single-start rule.
        /// </summary>
        public void BeginErrorReadLine() {
            if (IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Null means error redirection was off or the process was never started.
            if (_standardError == null) {
                throw new Exception("Failed to begin the process output error reading. Ensure that redirection for output errors is enabled.");
            }

            if (_asyncError != null) {
                throw new Exception("The process output errors reading has been already started.");
            }

            // Each line from the error pipe goes to OutputErrorLineReadCompleted.
            _asyncError = new AsyncStreamLineReader(_standardError.BaseStream, _standardError.CurrentEncoding,
                OutputErrorLineReadCompleted);

            _asyncError.BeginRead();

            if ((LogHelper.ThreadPooling > 1) && SellarixLog.IsTrace) {
                SellarixLog.ReportTraceWithSource(LogCategory, "Started the sysem proccess " + this.NamePID() + 
                    " output errors reading");
            }
        }

        /// <summary>
        /// Same as the output handler: a line is counted and delivered only when ErrorDataReceived
        /// has subscribers.
        /// </summary>
        void OutputErrorLineReadCompleted(string data) {
            if (_errorDataReceived != null) {
                _standardOutputErrorReadChars += data.Length;

                _errorDataReceived(this, new ProcessAsUserOutputDataReceivedEventArgs(data));
            }
        }
        #endregion
        #endregion

        #region Kill
        /// <summary>
        /// Raised once by SetExited after the exit is recorded, on a pool thread or the waiting
        /// thread, and never during disposal.
        /// </summary>
        public event EventHandler Exited {
            add {
                while (true) {
                    var oldValue = _exitedHandler;
                    var newValue = (EventHandler) Delegate.Combine(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _exitedHandler, newValue, oldValue);

                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
            remove {
                while (true) {
                    var oldValue = _exitedHandler;
                    var newValue = (EventHandler) Delegate.Remove(oldValue, value);
                    var comparand = Interlocked.CompareExchange(ref _exitedHandler, newValue, oldValue);

                    if (ReferenceEquals(comparand, oldValue)) {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Read by SetExited and changed only through the accessors above.
        /// </summary>
        EventHandler _exitedHandler;

        /// <summary>
        /// Same as Dispose but without suppressing finalization; the finalizer then returns early
        /// because the object is already disposed.
        /// </summary>
        internal void Close() {
            Dispose(true);
        }

        /// <summary>
        /// Kills the process quitly without exceptions.
        /// </summary>
        void SafeKill() {
            // Exceptions are swallowed so disposal can go on.
            try {
                if (_processHandle != null && !_processHandle.IsInvalid) {
                    // Terminates with exit code -1; a process that has already exited is left
                    // alone apart from a call that may fail quietly.
                    NativeMethods.TerminateProcess(_processHandle, -1);
                }
            }
            catch {}
        }
        #endregion

        #region Process resources
        #region Properties
        /// <summary>
        /// Becomes true as the first step of Dispose and never goes back to false.
        /// </summary>
        internal bool IsDisposed { get { return _disposed; } }

        /// <summary>
        /// Volatile because pool callbacks read it while another thread disposes.
        /// </summary>
        volatile bool _disposed;

        /// <summary>
        /// Set only in SetExited, under SyncRoot.
        /// </summary>
        volatile bool _exited;
        /// <summary>
        /// Throws when no process has been started instead of returning false.
        /// </summary>
        internal bool HasExited {
            get {
                EnsureAssociated();

                return _exited;
            }
        }

        /// <summary>
        /// Meaningful only after HasExited is true; -1 means the code could not be read.
        /// </summary>
        volatile int _exitCode;
        /// <summary>
        /// Throws when no process has been started.
        /// </summary>
        internal int ExitCode {
            get {
                EnsureAssociated();

                return _exitCode;
            }
        }

        /// <summary>
        /// Totals of characters delivered to subscribers, kept for the completion trace.
        /// </summary>
        long _standardOutputDataReadChars;
        long _standardOutputErrorReadChars;
        #endregion

        #region Internal methods
        /// <summary>
        /// Guard used by the exit members; it checks association only, not disposal.
        /// </summary>
        void EnsureAssociated() {
            if (_processHandle == null) {
                throw new Exception("No process is associated with this object.");
            }
        }
        #endregion

        #region Process resources
        /// <summary>
        /// The finalizer runs the same cleanup, including killing a still-running process.
        /// </summary>
        ~ProcessAsUser() {
            Dispose(false);
        }

        /// <summary>
        /// Runs once: it stops the watch, kills the process, records its exit, then releases the
        /// readers, streams and process handle. The steps do not depend on disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (_disposed) {
                return;
            }

            // Set first so SetExited below skips Exited and concurrent calls return.
            _disposed = true;

            try {
                // Stopped before the kill so the pool callback is cancelled rather than raced.
                StopWatchForExit();
            }
            catch{}

            // Any process still running is killed, so disposal never leaves an orphaned child.
            SafeKill();

            // Records the exit and tries to read the code from the handle, which has not been
            // closed yet.
            try {
                SetExited();
            }
            catch {}

            // The async readers go first because they read from the base streams of the readers
            // disposed next.
            SafeOps.Dispose(_asyncOutput);
            SafeOps.Dispose(_asyncError);
            SafeOps.Dispose(_standardOutput);
            SafeOps.Dispose(_standardError);
            // The process handle goes last because SetExited above still needed it.
            SafeOps.Dispose(_processHandle);
        }

        public void Dispose() {
            Dispose(true);
            // Finalization is suppressed because all cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
