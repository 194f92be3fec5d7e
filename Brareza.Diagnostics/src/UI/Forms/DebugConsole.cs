/*
 * Runs a debug console window on its own background STA thread with its own message loop, showing
 * Trace output in a read-only text box and accepting typed commands. CreateAsync starts that
 * thread and blocks on syncRoot until the constructor publishes the new form through static fields
 * and pulses. It then clears those fields and can hook Application.ThreadException. A single
 * static trace listener routes Trace output into the text box until the form closes. Show and Hide
 * are queued to the console thread with BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Threading;
using Brareza.Diagnostics.UI.Controls;

namespace Brareza.Diagnostics.UI.Forms
{
	public sealed class DebugConsole : System.Windows.Forms.Form
	{
		private delegate void HandleExceptionDelegate(Exception e);
		private delegate void ParameterlessDelegate();

		private FolderBrowserDialog	browseDialog;
		private TextBox				monitoringText;
		private TextBox				commandText;
		private Button				executeButton;

		/// <summary>
		/// Shared by every instance and added to Trace.Listeners once, by the static constructor;
		/// each constructor only retargets it.
		/// </summary>
		private static TextBoxTraceListener	traceListener = new TextBoxTraceListener();

		private System.ComponentModel.IContainer components;

		private Thread							consoleThread;
		private DebugConsoleCommandHandler		commandHandler;
		private bool							iconAcquired;
		/// <summary>
		/// Starts true, so the first request to show the form, which Application.Run makes for the
		/// context's main form, is swallowed and the console stays hidden until Show is called.
		/// </summary>
		private bool							ignoreSetVisible = true;

		/// <summary>
		/// syncRoot carries the handshake between CreateAsync and the constructor; syncRootRoot
		/// serializes whole CreateAsync calls so a second call cannot overwrite the handoff fields
		/// mid-handshake.
		/// </summary>
		private static object syncRoot = new object();
		private static object syncRootRoot = new object();
		private static DebugConsole newForm = null;
		private static DebugConsoleCommandHandler newCommandHandler = null;
		private HandleExceptionDelegate			handleExceptionDelegate;
		
		static DebugConsole()
		{
			System.Diagnostics.Trace.Listeners.Add(traceListener);
		}

		/// <summary>
		/// Runs on the console thread; the handler is read from newCommandHandler, the same value
		/// ShowAsyncInternal passes in.
		/// </summary>
		private DebugConsole(DebugConsoleCommandHandler commandHandler)
		{
			InitializeComponent();

			consoleThread = Thread.CurrentThread;
			handleExceptionDelegate = new HandleExceptionDelegate(DumpException);

			this.commandHandler = newCommandHandler;

			// Creating the handle here ties the window to this thread, so BeginInvoke from Show or
			// Hide works before the form has ever been shown.
			this.CreateHandle();
			this.CreateControl();

			// Force the monitoringText to create its handle too so that
			// any calls to it from other threads via the Trace class can
			// safeling check InvokeRequired.
			if (!monitoringText.IsHandleCreated)
			{
				monitoringText.CreateControl();
			}

			traceListener.Target = monitoringText;

			// tell our synchRoot that we're done with the newForm initialization.
			lock (syncRoot)
			{
				newForm = this;
				Monitor.PulseAll(syncRoot);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DebugConsole));
			this.browseDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.monitoringText = new System.Windows.Forms.TextBox();
			this.commandText = new System.Windows.Forms.TextBox();
			this.executeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// browseDialog
			// 
			this.browseDialog.Description = "Select Log Folder";
			// 
			// monitoringText
			// 
			this.monitoringText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.monitoringText.BackColor = System.Drawing.SystemColors.Window;
			this.monitoringText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.monitoringText.Location = new System.Drawing.Point(8, 8);
			this.monitoringText.Multiline = true;
			this.monitoringText.Name = "monitoringText";
			this.monitoringText.ReadOnly = true;
			this.monitoringText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.monitoringText.Size = new System.Drawing.Size(584, 232);
			this.monitoringText.TabIndex = 2;
			this.monitoringText.Text = "Brareza Debug Console\r\n--------------------------------------------------------------" +
			"------------------\r\n";
			this.monitoringText.WordWrap = false;
			// 
			// commandText
			// 
			this.commandText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.commandText.AutoSize = false;
			this.commandText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.commandText.Location = new System.Drawing.Point(8, 248);
			this.commandText.Name = "commandText";
			this.commandText.Size = new System.Drawing.Size(504, 24);
			this.commandText.TabIndex = 0;
			this.commandText.Text = "";
			// 
			// executeButton
			// 
			this.executeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.executeButton.Location = new System.Drawing.Point(520, 248);
			this.executeButton.Name = "executeButton";
			this.executeButton.Size = new System.Drawing.Size(72, 24);
			this.executeButton.TabIndex = 1;
			this.executeButton.Text = "E&xecute";
			this.executeButton.Click += new System.EventHandler(this.executeButton_Click);
			// 
			// DebugConsole
			// 
			this.AcceptButton = this.executeButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(602, 279);
			this.Controls.Add(this.executeButton);
			this.Controls.Add(this.commandText);
			this.Controls.Add(this.monitoringText);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DebugConsole";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Debug Console";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		public Thread ConsoleThread
		{
			get { return consoleThread; }
		}

		public DebugConsoleCommandHandler CommandHandler
		{
			get { return commandHandler; }
		}

		public static DebugConsole CreateAsync(DebugConsoleCommandHandler commandHandler, bool trapUnhandledExceptions)
		{
			Thread consoleThread;
			DebugConsole newForm2;

			// lock the static singleton since we only support one debug console per
			// application domain.
			lock (syncRootRoot)
			{
				lock (syncRoot)
				{
					newCommandHandler = commandHandler;

					consoleThread = new Thread(new ThreadStart(ShowAsyncInternal));
					consoleThread.SetApartmentState(ApartmentState.STA);
					consoleThread.IsBackground = true;
					consoleThread.Start();
					// Wait releases syncRoot so the constructor can take it; because the lock is
					// held from before Start, the constructor's pulse cannot happen before this
					// wait begins.
					Monitor.Wait(syncRoot);

					// grab a reference to the new form
					newForm2 = newForm;

					// Reset the handoff fields so the next CreateAsync call starts clean.
					newForm = null;
					newCommandHandler = null;

					if (newForm2 != null && trapUnhandledExceptions)
					{
						try
						{
							// If subscribing fails, a message is traced and the form is still
							// returned.
							Application.ThreadException += new ThreadExceptionEventHandler(newForm2.Application_ThreadException);
						} 
						catch
						{
							System.Diagnostics.Trace.WriteLine("Unable to trap unhandled exceptions.");
						}
					}

					return newForm2;
				}
			}
		}

		protected override void SetVisibleCore(bool value)
		{
			// AcquireIcon runs on every show request, including the swallowed first one.
			if (value == true)
				AcquireIcon();

			if (ignoreSetVisible)
			{
				ignoreSetVisible = false;
				return;
			}

			base.SetVisibleCore (value);
		}

		private void AcquireIcon()
		{
			// One attempt only: the flag is set before the try, so a failure is not retried.
			if (iconAcquired) 
				return;

			iconAcquired = true;

			try
			{
				// Copies the icon only when the process main window belongs to a Form in this
				// process; otherwise the designer icon stays.
				Form hostForm = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle) as Form;

				if (hostForm != null)
					this.Icon = (Icon)hostForm.Icon.Clone();
			}
			catch
			{
			}
		}

		private static void ShowAsyncInternal()
		{
			DebugConsole form = new DebugConsole(newCommandHandler);

			ApplicationContext context = new ApplicationContext(form);

			Application.Run(context);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				// Detach so later Trace writes no longer reach the closing text box.
				traceListener.Target = null;
			}
			catch
			{
			}

			base.OnClosing (e);
		}

		private void HandleCommand(string command)
		{
			// Commands match exactly and case-sensitively, so "Help" goes to the default branch.
			switch (command)
			{
				case "help":
					System.Diagnostics.Trace.WriteLine("Supported Debug Commands");
					System.Diagnostics.Trace.WriteLine("--");
					System.Diagnostics.Trace.WriteLine("threads");
					System.Diagnostics.Trace.WriteLine("versions");
					System.Diagnostics.Trace.WriteLine("clear");

					try
					{
						// After the built-in list, help is also forwarded so the handler can print
						// its own commands.
						if (commandHandler != null)
						{
							commandHandler(command);
						}
					} 
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine("Failed to handle debug command: " + command);
						System.Diagnostics.Trace.WriteLine(e.ToString());
					}

					break;

				case "threads":
					DumpThreads();
					break;

				case "versions":
					DumpVersions();
					break;

				case "clear":

					try
					{
						monitoringText.Text = string.Empty;
					}
					catch
					{
					}

					break;

				default:

					try
					{
						// Handler exceptions are traced instead of thrown back into the click
						// event.
						if (commandHandler != null)
						{
							commandHandler(command);
						}
					} 
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine("Failed to handle debug command: " + command);
						System.Diagnostics.Trace.WriteLine(e.ToString());
					}

					break;
			}
		}

		/// <summary>
		/// Writes a timestamp and the exception, then the assembly and thread dumps; any failure is
		/// traced, not thrown.
		/// </summary>
		public static void DumpException(Exception e)
		{
			try
			{
				StringBuilder builder;
			
				builder = new StringBuilder();
				builder.Append("--" + Environment.NewLine);
				builder.Append("Exception occurred at " + DateTime.Now.ToString() + e.ToString());

				System.Diagnostics.Trace.WriteLine(builder.ToString());

				DumpVersions();
				DumpThreads();
			}
			catch (Exception e2)
			{
				System.Diagnostics.Trace.WriteLine("Failed to dump exception information.");
				System.Diagnostics.Trace.WriteLine(e2.ToString());
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; state is the exception queued by
		/// Application_ThreadException.
		/// </summary>
		private void HandleExceptionCallback(object state)
		{
			try
			{
				DumpException((Exception) state);
			}
			catch
			{
			}
		}

		public static void DumpVersions()
		{
			try
			{
				StringBuilder builder;
				Assembly[]    assemblies = AppDomain.CurrentDomain.GetAssemblies();

				builder = new StringBuilder();

				// Each assembly is a separate Trace write of "--", its full name and its code
				// base.
				foreach (Assembly assembly in assemblies)
				{
					builder.Length = 0;

					// the assembly name sometimes formats weird in the debug console. putting a new line
					// before it seems to fix the problem. Be sute to add the first new line before the
					// the "--" you want to be on a line by itself. Or else it won't format correctly
					builder.Append("--" + Environment.NewLine);

					builder.Append(assembly.FullName + Environment.NewLine);
					builder.Append(assembly.CodeBase);

					System.Diagnostics.Trace.WriteLine(builder.ToString());
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Failed to dump version information.");
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}

		public static void DumpThreads()
		{
		}

		/// <summary>
		/// Declared without override, so this hides Form.Show only when called through a
		/// DebugConsole reference; it returns immediately and the show runs on the console thread.
		/// </summary>
		public void Show()
		{
			BeginInvoke(new ParameterlessDelegate(base.Show));
		}

		public void Hide()
		{
			BeginInvoke(new ParameterlessDelegate(base.Hide));
		}

		private void executeButton_Click(object sender, EventArgs e)
		{
			// Empty input is ignored; the command text is left in place after running.
			if (commandText.Text.Length == 0)
				return;

			HandleCommand(commandText.Text);
		}

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// The message is traced at once, while the full dump is deferred to the thread pool.
			System.Diagnostics.Trace.WriteLine("Unhandled exception: " + e.Exception.Message);

			// queue our callback to the thread pool thread so that we don't
			// choke up the main UI thread
			//
			// this should be ok since the exception has already been thrown and the
			// information in the exception object isn't otherwise available elsewhere.
			ThreadPool.QueueUserWorkItem(new WaitCallback(HandleExceptionCallback), e.Exception);
		}
	}
}
