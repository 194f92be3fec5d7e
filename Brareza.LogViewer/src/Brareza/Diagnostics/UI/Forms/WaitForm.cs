/*
 * Runs a delegate on a thread-pool thread while a modal wait dialog blocks the calling UI thread,
 * then returns the delegate's result or rethrows its exception. Invoke creates an OperationResult
 * that both carries the outcome and serves as the lock object, queues DoAsyncOperation, and enters
 * ShowDialog. The worker records the outcome, then waits on that lock until SetVisibleCore has
 * flagged the form as shown. Only then does it marshal Close to the UI thread, so a delegate that
 * finishes at once cannot close a form that is not yet shown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.Diagnostics.UI.Forms
{
    [System.Runtime.InteropServices.Guid("8DE1EC8E-CDDE-43F2-81F8-64322C6D5BCD")]
    public class WaitForm : System.Windows.Forms.Form
    {
        private delegate void CloseDelegate();

        /// <summary>
        /// Filled by the worker thread and read by Invoke only after ShowDialog returns, by which
        /// time the worker has finished writing it.
        /// </summary>
        private class OperationResult
        {
            private object result;
            private Exception errorState;

            public OperationResult()
            {
            }
            public OperationResult(object result, Exception errorState)
            {
                this.result = result;
                this.errorState = errorState;
            }
            public object Result
            {
                get { return result; }
                set { result = value; }
            }
            public Exception ErrorState
            {
                get { return errorState; }
                set { errorState = value; }
            }
        }

        private Label messageLabel;
        private System.ComponentModel.Container components;
        private object lockObject;
        private volatile bool isVisible;
        private bool iconAcquired;
		
        private WaitForm(object lockObject)
        {
            InitializeComponent();
            this.lockObject = lockObject;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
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
            ResourceManager resources = new ResourceManager(typeof(WaitForm));
            this.messageLabel = new Label();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            this.messageLabel.Location = new Point(8, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(192, 23);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "Please wait...";
            this.messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // WaitForm
            // 
            this.AutoScaleBaseSize = new Size(5, 14);
            this.ClientSize = new Size(210, 50);
            this.ControlBox = false;
            this.Controls.Add(this.messageLabel);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// Blocks in ShowDialog until the worker closes the dialog. An exception from the delegate
        /// is shown through DialogBase and then rethrown here, on the calling thread, rather than
        /// on the pool thread.
        /// </summary>
        public static object Invoke(string message, IWin32Window parent, Delegate d, params object[] parameters)
        {
            OperationResult result = new OperationResult();
            WaitForm wd = new WaitForm(result);
            wd.messageLabel.Text = message;
            // The array order (form, delegate, arguments, result) must match the casts in
            // DoAsyncOperation.
            System.Threading.ThreadPool.QueueUserWorkItem(DoAsyncOperation, new object[]{wd, d, parameters, result});
            wd.ShowDialog(parent);
            if(result.ErrorState != null)
            {
                DialogBase.ShowExternal(result.ErrorState.ToString());
                throw result.ErrorState;
            }
            return result.Result;
        }

		/// <summary>
		/// Signals that the form can be made visible.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			if(value) AcquireIcon();
			base.SetVisibleCore (value);
			// PulseAll wakes the worker if it is already waiting in DoAsyncOperation; if it has
			// not started waiting yet, the flag lets it skip the wait.
			lock(lockObject)
			{
				isVisible = true;
				System.Threading.Monitor.PulseAll(lockObject);
			}
		}
		
		/// <summary>
		/// Runs once per form: copies the icon of the process main window when that window is a
		/// Form of this process, otherwise keeps the resource icon; any failure is ignored.
		/// </summary>
		private void AcquireIcon()
		{
			if (iconAcquired) return;
			iconAcquired = true;
			try
			{
				Form parent = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle) as Form;
				if (parent != null)
					Icon = (Icon)parent.Icon.Clone();
			}
			catch
			{
			}
		}
		
        private static void DoAsyncOperation(object state)
        {
            object[] args = (object[])state;
            WaitForm wd = (WaitForm) args[0];
            Delegate d = (Delegate) args[1];
            object[] parameters = (object[]) args[2];
            OperationResult result = (OperationResult) args[3];
            try
            {
                result.Result = d.DynamicInvoke(parameters);
            }
            catch(System.Reflection.TargetInvocationException x)
            {
                // DynamicInvoke wraps the delegate's own exception, so the inner one is kept; the
                // wrapper is used only when it has no inner exception.
                result.ErrorState = x.InnerException;
                if(result.ErrorState == null)
                    result.ErrorState = x;
            }
            catch(Exception x)
            {
                result.ErrorState = x;
            }
            finally
            {
                lock(wd.lockObject)
                {
                    // Looping on the flag covers a worker that arrives after the form is shown,
                    // which never waits, and a wake-up while the flag is still false.
                    while(!wd.isVisible)
                    {
                        System.Threading.Monitor.Wait(wd.lockObject);
                    }
                    CloseDelegate close = new CloseDelegate(wd.Close);
                    // Control.Invoke runs Close on the dialog's UI thread and blocks the worker
                    // until it has run.
                    wd.Invoke(close);
                }
            }
        }
        
	}
}
