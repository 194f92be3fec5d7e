using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// This static type provides helper methods to add additional control
	/// level operations.
	/// </summary>
	public static class ControlHelper
	{
		#region ReplaceWhitespace

		/// <summary>
		/// This method allows you to specify the textbox auto-filter whitespace
		/// character. If any whitespace is encountered in text of the textbox an alert box
		/// with the specified error message appears, and all whitespace is removed.
		/// </summary>
		/// <param name="txt">Textbox</param>
		/// <param name="errorMessage">Error message to appear upon removal of whitespace.</param>
		public static void DisallowWhitespace(TextBox txt, string errorMessage)
		{
			// The script block is registered on the page that is handling the current request, so
			// this must be called while a Page is processing it.
			Page currentPage = HttpContext.Current.Handler as Page;
			if (currentPage == null)
				throw new InvalidOperationException("Current http handler is not a 'Page'.");
			if (txt == null)
				throw new ArgumentException("Inbound textbox can not be null.");

			if (errorMessage == null)
				errorMessage = string.Empty;

			// The message is inserted into the script as it stands, so a double quote in it would
			// end the JavaScript string early.
			string script = string.Format("javascript:ReplaceWhitespace(this, \"{0}\");", errorMessage);
			// The call is only appended when the same text is not already in onchange, so repeated
			// calls with the same message add it once.
			if (txt.Attributes["onchange"] == null || txt.Attributes["onchange"].IndexOf(script) < 0)
				txt.Attributes["onchange"] += script;

			//Register the required client script.
			if (!currentPage.ClientScript.IsClientScriptBlockRegistered(typeof(ControlHelper), "ReplaceWhitespace"))
			{
				// Registered once per page under a fixed key, so every textbox shares one
				// ReplaceWhitespace function whatever message each passes.
				currentPage.ClientScript.RegisterClientScriptBlock(typeof(ControlHelper), "ReplaceWhitespace", @"
					<script language='javascript'>
						function ReplaceWhitespace(textbox, errorMessage)
						{
							var regex =/\s/g;
							var noWhitespace = textbox.value.replace(regex, '');
							if (noWhitespace.length != textbox.value.length)		//Whitespace characters exist.
							{
								alert(errorMessage);
								textbox.value = noWhitespace
							}
						}
					</script>
					");
			}
		}
	
		#endregion

		#region Localized Changed

		/// <summary>
		/// This method allows you to specify the range of integers the text box is allowed to
		/// contain. The value of the text box is automatically filtered to contain digits only.
		/// If the numeric text box contains a number too small or too large, the number
		/// is set to the boundary number. Localized units (0-65535)
		/// </summary>
		/// <param name="txt">Textbox</param>
		public static void AllowTcpPortOnly(TextBox txt)
		{
			// 0 to 65535 is the full range of a TCP port number.
			AllowIntegerOnly(txt, 0, 65535);
		}

		/// <summary>
		/// This method allows you to specify the range of integers the text box is allowed to
		/// contain. The value of the text box is automatically filtered to contain digits only.
		/// If the numeric text box contains a number too small or too large, the number
		/// is set to the boundary number. Localized units.
		/// </summary>
		/// <param name="txt">Textbox</param>
		/// <param name="min">Minimum acceptable value.</param>
		/// <param name="max">Maximum acceptable value.</param>
		public static void AllowIntegerOnly(TextBox txt, int min, int max)
		{
			Page currentPage = HttpContext.Current.Handler as Page;
			if (currentPage == null)
				throw new InvalidOperationException("Current http handler is not a 'Page'.");
			if (txt == null)
				throw new ArgumentException("Inbound textbox can not be null.");
			// The check is inclusive, so min equal to max is allowed and pins the box to one
			// value.
			if (min > max)
				throw new ArgumentException("Minimum acceptable value is greater than the maximum acceptable value.");

			// Each distinct min/max pair adds its own call; for example 1 and 10 gives
			// "AllowIntegerOnly(this, 1, 10);".
			string script = string.Format("javascript:AllowIntegerOnly(this, {0}, {1});", min, max);
			if (txt.Attributes["onchange"] == null || txt.Attributes["onchange"].IndexOf(script) < 0)
				txt.Attributes["onchange"] += script;

			//Register the required client script.
			if (!currentPage.ClientScript.IsClientScriptBlockRegistered(typeof(ControlHelper), "AllowIntegerOnly"))
			{
				// The browser compares the filtered text with max and min as numbers, and an
				// out-of-range value is replaced by the nearer bound.
				currentPage.ClientScript.RegisterClientScriptBlock(typeof(ControlHelper), "AllowIntegerOnly", @"
				<script>
					/*********************************************************************
					Modifies the value of an input control to contain digits only. 
					The number is ensured to be in the 32 bit integer acceptable range.
					*********************************************************************/
					function AllowIntegerOnly(textbox, min, max)
					{
						//Remove all non-digit characters.
						
						textbox.value = textbox.value.replace(/^[^\d-]?|\D*/g, '');

						//Check the boundaries.
						
						if (textbox.value > max)		textbox.value = max;
						else if (textbox.value < min)	textbox.value = min;
					}
				</script>
			");
			}
		}

		#endregion

		#region DelayedShow, et alia

		/// <summary>
		/// Used both as the script registration key and as the client function name, so DelayedShow
		/// calls match the registered function.
		/// </summary>
		static string keyDelayedShow = "DelayedShow";

		public static void DelayedDisable(Button btnTrigger, Button btnSubject, int timeout)
		{
			if (btnTrigger == null)
				throw new ArgumentNullException("btnTrigger");
			if (btnSubject == null)
				throw new ArgumentNullException("btnSubject");

			// Unlike the onchange helpers, there is no duplicate check, so each call adds another
			// timer to the trigger's onclick.
			string script = string.Format("javascript:window.setTimeout(\"document.getElementById('{0}').disabled = true;\", {1});", btnSubject.ClientID, timeout);
			btnTrigger.Attributes["onclick"] += script;
		}

		/// <summary>
		/// Delayed version of javascript:alert(message).
		/// </summary>
		/// <param name="button">Button that should have the delayed alert action.</param>
		/// <param name="message">Message for the alert box.</param>
		/// <param name="timeout">Timeout, in milliseconds.</param>
		public static void DelayedAlert(Button button, string message, int timeout)
		{
			if (button == null)
				throw new ArgumentNullException("button");

			// The message is placed inside single quotes within a double-quoted string, so it is
			// escaped once for each of the two string literals.
			string script = string.Format("javascript:window.setTimeout(\"alert('{0}')\", {1});", HttpUtility.JavaScriptStringEncode(HttpUtility.JavaScriptStringEncode(message)), timeout);
			button.Attributes["onclick"] += script;
		}

		/// <summary>
		/// The onclick only calls the client function; RegisterDelayedShowScript must also run on
		/// the page or the call will fail in the browser.
		/// </summary>
		public static void DelayedShow(Button button, string tagId, bool show, int timeout)
		{
			if (button == null)
				throw new ArgumentNullException("button");

			string script = "javascript:window.setTimeout(\"{0}('{1}', {2})\", {3});";
			// show is lowered to "true" or "false" because the .NET text "True" is not a
			// JavaScript literal.
			script = string.Format(script, keyDelayedShow, tagId, show.ToString().ToLower(), timeout);
			button.Attributes["onclick"] += script;
		}

		/// <summary>
		/// Registers the client script used to delayed show a div's visibility.
		/// The Page must have a header (&lt;head&gt;) tag, as defined in Templates.Master.
		/// 
		/// This script is only included once per page.
		/// </summary>
		public static void RegisterDelayedShowScript()
		{
			Page currentPage = HttpContext.Current.Handler as Page;
			if (currentPage == null)
				throw new ApplicationException("Current http handler is not a Page.");

			if (!currentPage.ClientScript.IsClientScriptBlockRegistered(typeof(ControlHelper), keyDelayedShow))
			{
				// Braces are doubled because the text goes through string.Format; single braces
				// would be taken as format items.
				string script = @"
				<script language='javascript'>
					function {0}(tag, show)
					{{
						tag = document.getElementById(tag);
						if (tag != null)
						{{
							tag.style.display = (show ? 'block' : 'none');
						}}
					}}
				</script>
					";
				script = string.Format(script, keyDelayedShow);
				currentPage.ClientScript.RegisterClientScriptBlock(typeof(ControlHelper), keyDelayedShow, script);
			}
		}
		#endregion
	}
}
