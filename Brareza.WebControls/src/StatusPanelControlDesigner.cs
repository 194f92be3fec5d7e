using System;
using System.Text;

using System.Web.UI;

namespace Brareza.WebControls
{

	#region Designer for StatusPanelControl

	/// <summary>
	/// Design time representation of the <see cref="StatusPanelControl"/>.
	/// </summary>
	/// <remarks>This designer is used when using the control in the application editor.</remarks>
	internal class StatusPanelControlDesigner : BrarezaDesignerBase
	{
		/// <summary>
		/// Get the default HTML for the designer - based off out HTML rendering.
		/// </summary>
		/// <returns>A string of design time HTML.</returns>
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				html = this.GenerateControlDesignHTML();

				// The stylesheet is copied to a temp file as well, so the link tag can point at a
				// file on disk.
				TempFile tempFile = new TempFile(ViewControl, "StatusPanelControl.css");
				html = html.Replace( ResourceDealer.GetResourceLink("StatusPanelControl.css", "StatusPanelControl"), tempFile.FileName );

				tempFile = new TempFile(ViewControl, "StatusError.gif");
				// The status icons are replaced only if the rendered panel emits those exact
				// resource links.
				html = html.Replace( ResourceDealer.GetResourceLink("StatusError.gif", "StatusPanelControl"), tempFile.FileName );

				tempFile = new TempFile(ViewControl, "StatusWarning.gif");
				html = html.Replace( ResourceDealer.GetResourceLink("StatusWarning.gif", "StatusPanelControl"), tempFile.FileName );


				tempFile = new TempFile(ViewControl, "StatusInfo.gif");
				html = html.Replace( ResourceDealer.GetResourceLink("StatusInfo.gif", "StatusPanelControl"), tempFile.FileName );


			}
			catch (Exception ex)
			{
				html = this.GetErrorDesignTimeHtml(ex);
			}

			if (html.Length == 0)
			{
				html = this.GetEmptyDesignTimeHtml();
			}


			return html;

		}

		/// <summary>
		/// This method is used by the GetDesignTimeHtml method to generate
		/// the StatusPanelControl panel.
		/// </summary>
		/// <returns>The status panel control in design-time HTML.</returns>
		private string GenerateControlDesignHTML()
		{

			string html = "";

			// The stylesheet link comes first so the rendered panel's classes are styled in the
			// design view.
			html = @"<link href=""" + ResourceDealer.GetResourceLink("StatusPanelControl.css", "StatusPanelControl") + @""" type=""text/css"" rel=""stylesheet"" />" + "\r\n";

			// This is the component instance itself, so the sample message below is added to it
			// and not to a copy.
			StatusPanelControl statusPanelControl = (StatusPanelControl)this.Component;

			//fake out the status control for the design time view.
			statusPanelControl.AddMessage("Designer Mode: Defaults to status type: Info", StatusType.Info);

			// Rendering goes through an HtmlTextWriter over a StringBuilder so the control's
			// output can be captured as a string.
			System.Text.StringBuilder sb = new StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter(sb);

			HtmlTextWriter writer = new HtmlTextWriter(sw);

			//Render the status panel control
			statusPanelControl.RenderControl(writer);
			// Appended after the link tag, keeping the stylesheet ahead of the panel markup.
			html += sb.ToString();


			return html;

		}

	}
	#endregion
}
