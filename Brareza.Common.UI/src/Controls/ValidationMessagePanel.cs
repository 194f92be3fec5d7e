using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	///	An ASP.NET MessagePanel control with validators.
	/// Unlike the base MessagePanelControl which displays only manually coded messages, 
	/// this control also includes all validator control messages.
	/// </summary>
	[Designer("Brareza.VSIntegration.Design.MessagePanelDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f")]
	public class ValidationMessagePanel : MessagePanel
	{
		protected override void RenderMessages(HtmlTextWriter writer)
		{
			//
			// Get invalid validation controls 
			//
			string[]	errorMessages		= new string[ErrorMessages.Count];
			// Copies the manual error messages first so they are listed before any validator
			// messages.
			ErrorMessages.CopyTo(errorMessages, 0);
			StringCollection	messages	= new StringCollection();
			messages.AddRange(errorMessages);

			// Only validators that failed add their text, and this runs at render time, so
			// validation must already have run for them to show.
			foreach (IValidator validator in Page.Validators)
			{
				if (!validator.IsValid)
					messages.Add(validator.ErrorMessage);
			}

			// Errors are written before warnings and status messages.
			WriteMessages(writer, "Error", messages, "err", "errOne");
			WriteMessages(writer, "Warning", WarningMessages, "warn", "warnOne");
			WriteMessages(writer, "Status", StatusMessages, "status", "statusOne");
		}
	}
}
