using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls {
	/// <summary>
	/// A TraceListener to display typical diagnostic messages in a TextBox.
	/// </summary>
	public class TextBoxTraceListener : TraceListener {
		/// <summary>
		/// The target handle destroyed event handler.
		/// </summary>
		private readonly EventHandler targetHandleDestroyedEventHandler;

		/// <summary>
		/// The target.
		/// </summary>
		private TextBox target;

		/// <summary>
		/// The target form.
		/// </summary>
		private Form targetForm;

		/// <summary>
		/// Logged message accumulator.
		/// </summary>
		private readonly StringBuilder accumulator = new StringBuilder();

		/// <summary>
		/// Create a new TextBoxTraceListener.  The Target property must be initialized appropriately.
		/// </summary>
		public TextBoxTraceListener() : this(null) {
		}

		/// <summary>
		/// Create a new TextBoxTraceListener and initialize the default target.
		/// </summary>
		/// <param name="target">The target TextBox to output to, may be null to delay binding</param>
		public TextBoxTraceListener(TextBox target) {
			// The delegates are created once, so every BeginInvoke call reuses the same instances.
			targetHandleDestroyedEventHandler = TargetHandleDestroyed;
			appendTextDelegate = AppendText;
			setTextDelegate = SetText;
			// Assigning through the property subscribes to HandleDestroyed and replays any
			// accumulated text.
			Target = target;
		}

		/// <summary>
		/// Gets or sets the TextBox being monitored.
		/// </summary>
		public virtual TextBox Target {
			get {
				lock (this)
				{
					return target;
				}
			}
			set {
				lock (this)
				{
					if (target != null) {
						try {
							// Unsubscribing first keeps the destruction of the old box from
							// clearing the new target.
							target.HandleDestroyed -= targetHandleDestroyedEventHandler;
                        } catch {
						}
					}

					target = value;

					if (target != null) {
						try {
							target.HandleDestroyed += targetHandleDestroyedEventHandler;
                        } catch {
							// If subscribing fails, the listener stays unbound.
							target = null;
							return;
						}

						if (target != null) {
							try {
								if (target.IsHandleCreated) {
									// Replays everything written so far, so a box bound late shows
									// the full history, trimmed to MaxLength by AppendText.
									target.BeginInvoke(appendTextDelegate, new object[] { accumulator.ToString() });
								} else {
									// Without its own handle, the box is updated through its form,
									// which can marshal to the UI thread once the form's handle
									// exists.
									targetForm = target.FindForm();

									if (targetForm != null
										&& targetForm.IsHandleCreated) {
										targetForm.BeginInvoke(appendTextDelegate, new object[] { accumulator.ToString() });
									}
								}
							} catch {
								// Target form disposed
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Write output to Target TextBox.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void Write(string message) {
			// The accumulator keeps every message, which makes the replay to a newly bound target
			// possible.
			lock (accumulator) {
				accumulator.Append(message);
			}

			if (target != null) {
				try {
					if (target.IsHandleCreated) {
						// BeginInvoke queues the update to the UI thread without waiting, so Write
						// may be called from any thread.
						target.BeginInvoke(appendTextDelegate, new object[] { message });
					} else {
						if (targetForm != null
							&& targetForm.IsHandleCreated) {
							targetForm.BeginInvoke(appendTextDelegate, new object[] { message });
						}
					}
				} catch {
					// Target or targetForm disposed
					Target = null;
				}
			}
		}

		/// <summary>
		/// Write output to Target TextBox and append with a new line character.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void WriteLine(string message) {
			Write(message + Environment.NewLine);
		}
		/// <summary>
		/// A delegate used to invoke the AppendText method.
		/// </summary>
		private delegate void AppendTextDelegate(string text);
		/// <summary>
		/// A delegate used to invoke the SetText method.
		/// </summary>
		private delegate void SetTextDelegate(string text);

		/// <summary>
		/// Set the text in the target.
		/// </summary>
		/// <param name="text">The text.</param>
		private void SetText(string text) {
			try {
				if (text == null
					|| text.Length == 0) {
					return;
				}

				TextBox currentTarget = target;

				if (currentTarget == null) {
					return;
				}

				int maxLength = currentTarget.MaxLength;
				int targetLength = text.Length;

				if (targetLength > maxLength) {
					// The tail is kept: 120 characters with MaxLength 100 keep characters 20
					// through 119.
					currentTarget.Text = text.Substring(targetLength - maxLength, maxLength);

					if (currentTarget.Focused) {
						currentTarget.Select(maxLength, 0);
					}
				} else {
					currentTarget.Text = text;

					if (currentTarget.Focused) {
						currentTarget.Select(targetLength, 0);
					}
				}
			} catch {
				// Silence exceptions.
			}
		}

		/// <summary>
		/// Append to the text in the target.
		/// </summary>
		/// <param name="text">The text.</param>
		private void AppendText(string text) {
			try {
				if (text == null
					|| text.Length == 0) {
					return;
				}

				TextBox currentTarget = target;

				if (currentTarget == null) {
					return;
				}

				string currentText = currentTarget.Text;
				int maxLength = currentTarget.MaxLength;

				int currentValueLength = currentText.Length;
				int addLength = text.Length;

				// The caret position is read before the text changes, so the view follows new
				// output only if the user was already at the end.
				bool atEnd = (currentTarget.SelectionStart == currentTarget.TextLength
					|| currentTarget.TextLength == 0);

				if (addLength > maxLength) {
					// If the value to append is larger than the whole buffer, just replace
					// the contents with the tail end of the value.
					currentTarget.Text = text.Substring(addLength - maxLength, maxLength);
				} else if (currentValueLength + addLength > maxLength) {
					// If there is insufficient space, look for the nearest line boundary
					// and discard upto it to make room instead of chopping up the text
					// on a per-character basis.
					int lineBoundaryPosition = currentText.IndexOf('\n');

					if (lineBoundaryPosition > 0) {
						currentTarget.Text = currentText.Substring(lineBoundaryPosition + 1) + text;
					} else {
						// For example, 90 current characters, 30 added and MaxLength 100 keep the
						// last 70 current characters plus the 30 new ones.
						currentTarget.Text = currentText.Substring(currentValueLength - (maxLength - addLength)) + text;
					}
				} else {
					currentTarget.AppendText(text);
				}

				if (atEnd) {
					currentTarget.Select(currentTarget.TextLength, 0);
				}

				currentTarget.ScrollToCaret();
			} catch {
				// Silence exceptions.
			}
		}

		/// <summary>
		/// Called when the target handle has been destroyed.
		/// Set the target to null.
		/// </summary>
		private void TargetHandleDestroyed(object sender, EventArgs e) {
			// Clearing through the property also unsubscribes from this event.
			Target = null;
		}
		private SetTextDelegate setTextDelegate;
		private AppendTextDelegate appendTextDelegate;
	}
}
