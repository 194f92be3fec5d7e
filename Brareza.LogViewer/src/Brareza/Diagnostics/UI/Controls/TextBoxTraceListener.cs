using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
    // A bit tricked out for a simple logging window:
    // asynchronous update of target control
    // no live locks on trace thread vs. UI thread
    // target text box recreation doesn't break the log
    // trimming of the log

    /// <summary>
    /// Provides a trace listener that can output to a TextBox, a RichTextBox, or any other text box that derives from it.
    /// </summary>
    public sealed class TextBoxTraceListener : TraceListener
    {
        /// <summary>
        /// The text box that is the target of the output.
        /// </summary>
        private TextBox _target;
        /// <summary>
        /// The owner form
        /// </summary>
        private Form _targetForm;
        /// <summary>
        /// The TextBox.AppendText call to be inbound to target from a different thread
        /// </summary>
        private readonly AppendTextDelegate _appendTextDelegate;

        public TextBoxTraceListener()
            : this((TextBox)null)
        {
        }

        public TextBoxTraceListener(TextBox target)
        {
            _appendTextDelegate = AppendText;
            Target = target;
        }
        /// <summary>
        /// Delegate binding class
        /// </summary>
        private delegate void AppendTextDelegate(string text);

        /// <summary>
        /// Gets or sets the target TextBox for the trace output.
        /// </summary>
        public TextBox Target
        {
            get { return _target; }
            set
            {
                // Serializes target swaps so the text box and its form are always set as a pair.
                lock (this)
                {
                    _target = value;
                    _targetForm = value != null ? value.FindForm() : null;
                    // If the text box has no form yet, the first open form is used, so BeginInvoke
                    // can still marshal.
                    if (_targetForm == null && Application.OpenForms.Count > 0)
                        _targetForm = Application.OpenForms[0];
                }
            }
        }

        /// <summary>
        /// Writes the output to the text box.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void Write(string message)
        {
            try
            {
                // BeginInvoke queues the append and returns at once, so the tracing thread never
                // waits on the UI thread. Any failure here detaches the target.
                if (_target.IsHandleCreated)
                    _target.BeginInvoke(_appendTextDelegate, message);
                else if (_targetForm != null && _targetForm.IsHandleCreated)
                    _targetForm.BeginInvoke(_appendTextDelegate, message);
            }
            catch
            {
                Target = null;
            }
        }

        /// <summary>
        /// Writes the output to the text box and terminates the line.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void WriteLine(string message)
        {
            Write(message + System.Environment.NewLine);
        }

        /// <summary>
        /// Formats and appends a new text into the target control, while trimming its contents if hit by limit of MaxLength
        /// </summary>
        /// <param name="text">The target text</param>
        private void AppendText(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return;
                // The field is read once, because Target can be replaced from another thread.
                TextBox tgt = _target;
                if (tgt == null)
                    return;

                text = "[" + DateTime.Now.ToString("T") + "] " + text;
                string currentText = tgt.Text;
                int limit = tgt.MaxLength;
                int currentLength = currentText.Length;
                int newLength = text.Length;
                // The log only follows new text when the caret was at the end or the box was
                // empty.
                bool lastCharSelected = tgt.SelectionStart == tgt.TextLength || tgt.TextLength == 0;

                // Keeps the last limit characters. Example: limit 100 and a 150-char entry keep
                // characters 50 to 149.
                if (newLength > limit) // only the most limit chars will fit?
                    tgt.Text = text.Substring(newLength - limit, limit);
                else if (currentLength + newLength > limit) // limit would be hit by new text - trim the oldest blocks till it fits
                {
                    // Not the mostly effective way but the laziest way to "chunk off" the oldest entries in the log
                    int nli = currentText.IndexOf('\n');
                    // Drops only the oldest line on each call. With no newline after position 0,
                    // it keeps the last limit minus newLength characters. Example: limit 100,
                    // current 80 and new 30 keep the last 70.
                    tgt.Text = (nli > 0 ? currentText.Substring(nli + 1) : currentText.Substring(currentLength - (limit - newLength))) + text;
                }
                else
                    tgt.AppendText(text);

                if (lastCharSelected) // don't scroll if the user wants to do something with selection or caret 
                    tgt.Select(tgt.TextLength, 0);
                tgt.ScrollToCaret();
            }
            catch { ; }
        }
    }
}
