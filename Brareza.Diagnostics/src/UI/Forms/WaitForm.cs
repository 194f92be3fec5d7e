using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace Brareza.Diagnostics.UI.Forms
{
	/// <summary>
	/// Provides a form for notifying the user that their operation is in progress.
	/// </summary>
	public class WaitForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.ComponentModel.Container components;

		private object lockObject;
		/// <summary>
		/// Set once the window has been shown. The worker waits on lockObject until this is true
		/// before closing the form.
		/// </summary>
		private volatile bool isVisible;
		private bool iconAcquired;

		/// <summary>
		/// Initializes a new instance of the <see cref="WaitForm"/> class.
		/// </summary>
		/// <param name="lockObject">Lock object that will notify when window has become visible.</param>
		private WaitForm(object lockObject)
		{
			InitializeComponent();
			this.lockObject = lockObject;
		}

		/// <summary>
		/// Release unmanaged resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if disposing, otherwise <see langword="false"/>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize component.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources = new System.Resources.ResourceManager(typeof(WaitForm));
			this.messageLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.messageLabel.Location = new System.Drawing.Point(8, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(192, 23);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "Please wait...";
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// WaitForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(210, 50);
			this.ControlBox = false;
			this.Controls.Add(this.messageLabel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Invokes a delegate while displaying a dialog to the user.
		/// </summary>
		/// <param name="message">Message to display to the user.</param>
		/// <param name="parent">Window parent.</param>
		/// <param name="d">Delegate to invoke.</param>
		/// <param name="parameters">Parameters to be used for the invoked delegate.</param>
		/// <returns>An object containing results of the methods invocation.</returns>
		public static object Invoke(string message, IWin32Window parent, System.Delegate d, params object[] parameters)
		{
			// Create our private lock arguments.
			OperationResult result = new OperationResult();

			// Create our wait form.
			WaitForm wf = new WaitForm(result);
			// The message is set before the dialog is shown, so it appears on the first paint.
			wf.messageLabel.Text = message;

			// Queue our asynchronous operation.
			ThreadPool.QueueUserWorkItem(new WaitCallback(DoAsyncOperation), new object[] { wf, d, parameters, result });

			// Show our dialog.
			wf.ShowDialog(parent);

			// bubble up any exceptions that occured.
			if (result.ErrorState != null)
			{
				// An exception thrown by the delegate is rethrown on the calling thread, only
				// after the dialog has closed.
				Trace.WriteLine(result.ErrorState.ToString());
				throw result.ErrorState;
			}

			// return our results.
			return result.Result;
		}

		/// <summary>
		/// Description of our custom form results.
		/// </summary>
		private class OperationResult
		{
			private object result;
			private System.Exception errorState;

			/// <summary>
			/// Initializes a new instance of the <see cref="OperationResult"/> class.
			/// </summary>
			public OperationResult()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="OperationResult"/> class.
			/// </summary>
			/// <param name="result">Results of the operation.</param>
			/// <param name="errorState">Error state of the operation</param>
			public OperationResult(object result, System.Exception errorState)
			{
				this.result = result;
				this.errorState = errorState;
			}

			/// <summary>
			/// Gets or sets the results of the operation.
			/// </summary>
			public object Result
			{
				get { return result; }
				set { result = value; }
			}

			/// <summary>
			/// Gets or sets the errors encountered during the operation.
			/// </summary>
			public System.Exception ErrorState
			{
				get { return errorState; }
				set { errorState = value; }
			}
		}

		/// <summary>
		/// Method launched by the ThreadPool to execute operation.
		/// </summary>
		/// <param name="state">Arguments to the method.</param>
		private static void DoAsyncOperation(object state)
		{
			object[] arguments = (object[])state;
			WaitForm wf = (WaitForm)arguments[0];
			System.Delegate d = (System.Delegate)arguments[1];
			object[] parameters = (object[])arguments[2];
			OperationResult result = (OperationResult)arguments[3];

			try
			{
				// DynamicInvoke wraps any exception from the target in a
				// TargetInvocationException. The handler below unwraps it so the caller sees the
				// original exception.
				result.Result = d.DynamicInvoke(parameters);
			}
			catch (TargetInvocationException tie)
			{
				result.ErrorState = tie.InnerException;

				// Falls back to the wrapper itself when it carries no inner exception.
				if (result.ErrorState == null)
					result.ErrorState = tie;
			}
			catch (System.Exception ex)
			{
				result.ErrorState = ex;
			}
			finally
			{
				lock (wf.lockObject)
				{
					// The delegate can finish before ShowDialog has made the form visible. Waiting
					// here means Close is never marshalled to a form that is not yet shown. The
					// loop re-checks the flag after every wakeup.
					while (!wf.isVisible)
						Monitor.Wait(wf.lockObject);

					CloseDelegate close = new CloseDelegate(wf.Close);
					// Close must run on the UI thread. Invoke blocks this worker until the call
					// has run there.
					wf.Invoke(close);
				}
			}
		}

		/// <summary>
		/// OnSetVisibleCode override.
		/// </summary>
		/// <param name="value">Passed to base.SetVisibleCore</param>
		protected override void SetVisibleCore(bool value)
		{
			if (value)
				AcquireIcon();

			base.SetVisibleCore(value);

			lock(lockObject)
			{
				isVisible = true;
				// Wakes the worker only after the base call, so the window exists by the time it
				// calls Close.
				Monitor.PulseAll(lockObject);
			}
		}

		/// <summary>
		/// Acquires the icon to place in the form.
		/// </summary>
		private void AcquireIcon()
		{
			// The lookup runs at most once per form, even when it fails.
			if (iconAcquired)
				return;

			iconAcquired = true;

			// If anything here fails, the icon loaded from resources stays in place.
			try
			{
				IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
				System.Windows.Forms.Control c = System.Windows.Forms.Control.FromHandle(mainWindowHandle);
				Form activeForm = c as Form;

				if (activeForm != null)
				{
					// The clone gives this form its own icon instance.
					Icon = (Icon)activeForm.Icon.Clone();
				}
			}
			catch
			{
			}
		}
		
		private delegate void CloseDelegate();
	}
}
