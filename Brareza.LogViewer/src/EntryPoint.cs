/*
 * Starts the program in one of three modes chosen by the first command-line switch: a help window,
 * a feed source, or the main viewer form. A static constructor first records whether the process
 * runs under an administrator account and whether that account is effectively elevated. Main
 * installs process-wide exception handlers before any mode runs, so failures in every mode are
 * reported through DialogBase. StartFeedSource parses the arguments into a LogFeedSource. Clone
 * and StartupFolder let other code relaunch the executable, optionally elevated.
 */
using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Brareza.LogViewer.Feeds;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer
{
	public class EntryPoint
	{
        public static readonly bool IsStartedAsAdministrator;
        public static readonly bool IsElevatedAdmin; // denotes "effective" administrator for the process; may be different from IsStartedAsAdministrator

        /// <summary>
        /// Any exception leaves both flags false. IsElevatedAdmin is decided only for
        /// administrators: with UAC off it is true outright, otherwise it copies
        /// UacHelper.IsProcessElevated.
        /// </summary>
        static EntryPoint()
        {
            try
            {
                IsStartedAsAdministrator = IsRunAsAdministrator();
                if (!IsStartedAsAdministrator)
                    return;
                if (!UacHelper.IsUacEnabled)
                {
                    IsElevatedAdmin = true;
                    return; // if user is administrator and uac is not enabled, it is down administrator
                }
                IsElevatedAdmin = UacHelper.IsProcessElevated;
            }
            catch { ; }
        }

		[STAThread]
		public static void Main(string [] args)
		{
            try
            {
                // CatchException routes UI-thread exceptions to Application.ThreadException
                // instead of the AppDomain handler; this mode must be set before any window is
                // created.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += ApplicationOnThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
                AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;

                // Only the second character of the first argument is examined, so '-h', '/help'
                // and '-foo' all count. An argument shorter than two characters, or one not
                // starting with '-' or '/', falls through to the main form.
                string key = args.Length > 0 ? args[0] : null;
                if (null != key && key.Length > 1 && (key[0] == '-' || key[0] == '/'))
                {
                    switch (key[1])
                    {
                        case '?':
                        case 'H':
                        case 'h':
                            {
                                ShowUsage();
                                return;
                            }
                        case 'F':
                        case 'f':
                            {
                                StartFeedSource(args);
                                return;
                            }

                        default:
                            break;
                    }
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Every argument, including an unrecognised switch, is passed on to MainForm.
                Application.Run(new MainForm(args));
            }
            catch (Exception x)
            {
                // The error goes both to DialogBase and to a message box owned by
                // MainForm.Instance.
                DialogBase.ShowExternal(x);
                MessageBox.Show(MainForm.Instance, x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                // ExceptionObject need not be an Exception; such values are traced with the
                // process id and the handler's own stack trace. Failures while reporting are
                // swallowed so the handler itself never throws.
                Exception ex = args.ExceptionObject as Exception;
                if(ex != null)
                    DialogBase.ShowExternal(ex);
                else Trace.TraceError("[LV2 E {0}]: Unexpected exception: {1}\n{2}", ProfilingPerformance.ProcessId, args.ExceptionObject ?? "<null>", new StackTrace(true));
            }
            catch{;}
        }


        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
        }


        private static void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if(e != null && e.Exception!=null)
                DialogBase.ShowExternal(e.Exception);
        }


        /// <summary>
        /// Returns the deployment data directory when running as a ClickOnce deployment and the
        /// executable's folder otherwise. ApplicationDeployment.CurrentDeployment throws outside a
        /// deployment, and the catch turns that into the fallback.
        /// </summary>
        public static string StartupFolder
        {
            get
            {
                try
                {
                    // 8.7: Leverage the ADE DataDirectory property so that we can keep .appref-ms in sync with the user's chosen startup folder.
                    if (ApplicationDeployment.CurrentDeployment != null)
                        return ApplicationDeployment.CurrentDeployment.DataDirectory;
                }
                catch{;} // exception = not an ADE instance
                return Application.StartupPath; // no can do with ADE, fallback to "standard"
            }
        }

        /// <summary>
        /// Launches another copy of this executable through the shell, with StartupFolder as
        /// working directory. The verb "runas" asks the shell to start it elevated, while an empty
        /// verb uses the default action. Returns false on any start failure, including a declined
        /// elevation prompt.
        /// </summary>
        public static bool Clone(bool admin)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
            psi.UseShellExecute = true;
            psi.WorkingDirectory = StartupFolder;
            psi.Verb = admin ? "runas" : string.Empty;
            try
            {
                Process.Start(psi);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool IsRunAsAdministrator()
        {
            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
            {
                // Returns false when no identity is available; otherwise reports membership of the
                // built-in Administrators role for the current token.
                WindowsPrincipal wp = wi != null ? new WindowsPrincipal(wi) : null;
                return wp != null ? wp.IsInRole(WindowsBuiltInRole.Administrator) : false;
            }
        }

		private static void WaitForEnter()
		{
			Console.Write("Press enter to continue...");
			Console.ReadLine();
		}

        private static void ShowUsage()
        {
            try
            {
                Application.Run(new HelpForm());
            }
            catch(Exception x)
            {
                DialogBase.ShowExternal(x);
            }
        }


        /// <summary>
        /// Parses every argument, including args[0] (the feed switch itself), which falls to the
        /// default branch and is used only if a directory of that name exists.
        /// </summary>
        private static void StartFeedSource(string [] args)
        {
	        LogFeedSource source = LogFeedSource.Create();
            bool watchListCleared = false;
            bool shutup = false;
	        for(int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch(arg)
                {
                    case "-q":
                    case "-Q":
                    {
                        shutup = true;
                        break;
                    }

                    case "-p":
                    case "-P":
                    {
                        // A value-taking switch consumes the next argument through ++i; when the
                        // switch is the last argument it is ignored. For example '-p pw -l 9000'
                        // sets Password to 'pw' and Port to 9000.
                        if(i < args.Length-1)
                            source.Password = args[++i];
                        break;
                    }

                    case "-e":
                    case "-E":
                    {
                        source.Encrypted = true;
                        break;
                    }

                    case "-l":
                    case "-L":
                    {
                        if(i < args.Length-1)
                        {
                            try
                            {
                                // A port that does not parse as an int leaves Port unchanged.
                                source.Port = int.Parse(args[++i]);
                            }
                            catch
                            {
                            }
                        }
                        break;
                    }

                    default:
                    {
                        try
                        {
                            if(System.IO.Directory.Exists(arg))
                            {
                                // The first existing directory clears the default watch list, so
                                // directories on the command line replace it and later ones are
                                // appended. Non-existent paths and path errors are skipped
                                // silently.
                                if(!watchListCleared)
                                {
                                    source.ClearWatchList();
                                    watchListCleared = true;
                                }
                                source.AddWatch(arg);
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                }
            }

            // Without -q a FeedSourceForm window is run; with -q the source starts without any
            // window.
            if(!shutup)
            {
                Application.Run(new FeedSourceForm());
            }
            else
            {
                try
                {
                    source.Start();
                }
                catch(Exception x)
                {
                    DialogBase.ShowExternal("Failed to activate feed", x);
                    return;
                }
                try
                {
                    // The windowless feed keeps the process alive by sleeping forever; the finally
                    // disposes the source only if the sleep is ended by an interrupt or abort.
                    Thread.Sleep(Timeout.Infinite);
                }
                finally
                {
                    SafeOps.SafeDispose(ref source);
                }
            }
        }
	}
}
