/*
 * Builds the Visual Studio design-view HTML for the date/time control as nested tables: a date box
 * with a calendar icon and an hour/minute pair with arrow icons. The flags ShowDateSelector,
 * ShowTimeSelector, their label flags, Enabled and DateTimeAlign decide which parts appear and
 * whether they sit side by side or stacked. GenerateControlDesignHTML points the images at
 * resource links. GetDesignTimeHtml then copies each image to a temp file and swaps the links for
 * those file paths so the designer can show them.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	#region Designer for DateTimeControl

	/// <summary>
	/// Design time representation of the <see cref="DateTimeControl"/>.
	/// </summary>
	internal class DateTimeControlDesigner : BrarezaDesignerBase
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
				// The markup returned here refers to images by resource link; the steps below
				// replace each link with a local file path.
				html = this.GenerateControlDesignHTML();

				TempFile tempFile;

				// TempFile copies the named embedded resource from the assembly of ViewControl
				// into a new temp file, and throws ArgumentException when the resource is missing,
				// which sends control to the catch below.
				tempFile = new TempFile(ViewControl, "calendar.gif");
				// Replace changes every match and does nothing when the link is absent; only one
				// of the two calendar icons is emitted, depending on Enabled, so one of these two
				// calls always finds nothing.
				html = html.Replace( ResourceDealer.GetResourceLink("calendar.gif", "DateTimeControl"), tempFile.FileName );
			
				tempFile = new TempFile(ViewControl, "calendar_disabled.gif");
				html = html.Replace( ResourceDealer.GetResourceLink("calendar_disabled.gif", "DateTimeControl"), tempFile.FileName );

				// Both the hour and minute spinners use the same arrow links, so this single
				// Replace rewrites both of them.
				tempFile = new TempFile(ViewControl, "arrow_increment.gif");
				html = html.Replace( ResourceDealer.GetResourceLink("arrow_increment.gif", "DateTimeControl"), tempFile.FileName );

				tempFile = new TempFile(ViewControl, "arrow_decrement.gif");
				html = html.Replace( ResourceDealer.GetResourceLink("arrow_decrement.gif", "DateTimeControl"), tempFile.FileName );

				
			}
			catch (Exception ex)
			{
				// Any failure in generation, casting or resource extraction yields the base error
				// HTML instead of partly rewritten markup.
				html = this.GetErrorDesignTimeHtml(ex);
			}

			// Falls back to the base empty-control HTML when no markup was produced.
			if (html.Length == 0)
			{
				html = this.GetEmptyDesignTimeHtml();
			}


			return html;

		}

		/// <summary>
		/// This method is used by the GetDesignTimeHtml method to generate
		/// the DateTimeControl HTML.
		/// </summary>
		/// <returns>The date time control in design-time HTML.</returns>
		private string GenerateControlDesignHTML()
		{

			string						html;
			bool						vertical		= false;

			html = "";

			// The cast throws if this designer is attached to another control type, and that
			// exception is turned into error HTML by the caller.
			DateTimeControl dateTimeControl = ( DateTimeControl ) this.Component;

			// Compares the two enum values by their names.
			if ( dateTimeControl.DateTimeAlign.ToString() == DateTimeAlignment.Vertical.ToString() )
			{
				vertical = true;
			}

			//renders as date time control in application
			html += "<table style=\"margin: 0px; padding: 0px; border-width: 0px; border-collapse: collapse;\">";

			html += "<tr>";

			html += "<td style=\"padding: 0px;\">";

				// When the date selector is hidden, the surrounding cell is still written empty,
				// so the time part keeps its position.
				if ( dateTimeControl.ShowDateSelector == true )
				{
					html += "<table style=\"margin: 0px; padding: 0px; border-width: 0px; border-collapse: collapse;\">";
					html += "<tr>";

					if ( dateTimeControl.ShowDateSelectorLabel == true )
					{
						html += "<td style=\"text-align: left;\">";

						html += "Date";

						html += ":&nbsp;";
						html += "</td>";
					}

					html += "<td style=\"padding: 0px;\">";
						html += "<input type=\"text\" value=\"01/10/07\" style=\"text-align:center;width:93px;height:20px;\" />"; 
						html += "" ?? "";
					html += "</td>";

					html += "<td style=\"font-size:10px;\">&nbsp;</td>";

					// Draw the calendar button
					html += "<td>";
						// The icon follows the control's Enabled state, and the matching link is
						// the one GetDesignTimeHtml rewrites.
						if (dateTimeControl.Enabled)
						{
							html += @"<img src=""" +  ResourceDealer.GetResourceLink("calendar.gif", "DateTimeControl") + @"""/ ";	
						}
						else
						{
							html += @"<img src=""" + ResourceDealer.GetResourceLink("calendar_disabled.gif", "DateTimeControl") + @"""/ ";				
						}

						html += @"width=""25"" height=""22"" />";

					html += "</td>";


					html += "</tr>";
					// In vertical mode this inner table is left open, and the time section below
					// opens no table of its own but closes one at 269, so these two vertical
					// checks must stay paired.
					if ( vertical == false )
						html += "</table>";

				}

				html += "</td>";
			

			// For vertical layout, producea  line break now.
			if (vertical)
			{
				// Vertical layout ends the first row and starts another, placing the time selector
				// under the date selector; horizontal layout keeps both cells in one row.
				html += "</tr><tr>";
			}


			html += "<td>";
				// With the time selector hidden, only an empty cell is written.
				if ( dateTimeControl.ShowTimeSelector == true )
				{
					if ( vertical == false )
						html += "<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\">";

					html += "<tr>";

					if ( dateTimeControl.ShowTimeSelectorLabel == true)
					{
						html += "<td style=\"text-align: left; white-space: nowrap; padding-left: 5px;\" >";

						html += "Time";

						html += ":&nbsp;";
						html += "</td>";
					}

					html += "<td colspan=\"3\" align=\"left\">";

						html += "<table width=\"5\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">";

						html += "<tr>";

						html += "<td>";

							html += "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">";

							html += "<tr>";

							html += "<td>";
							// Hour box, followed by a two-row cell that stacks the increment and
							// decrement arrows with a 2px gap between them.
							html += "<input type=\"text\" value=\"05\" style=\"text-align:center;width:25px;height:23px;\" />";

							html += "</td>";

							html += "<td>";

								html += "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">";
					
								html += "<tr>";

								html += "<td valign=\"middle\"><img style=\"cursor: pointer; margin-left: 1px; border: 1px solid lightgrey; padding: 1px 0px; background-color: white;\"";
						
									html += "src=\"" +  ResourceDealer.GetResourceLink("arrow_increment.gif", "DateTimeControl") + "\" ";
									html += " /></td>";

								html += "</tr>";
								html += "<tr>";

								html += "<td style='height: 2px;'></td>";

								html += "</tr>";
								html += "<tr>";

								html += "<td valign=\"middle\"><img style=\"cursor:pointer; margin-left: 1px; border: 1px solid lightgrey; padding: 1px 0px; background-color: white;\"";

									html += "src=\"" + ResourceDealer.GetResourceLink("arrow_decrement.gif", "DateTimeControl") + "\" ";
									html += " /></td>";

								html += "</tr>";
								html += "</table>";

							html += "</td>";

							html += "</tr>";

							html += "</table>";

						html += "</td>";


							html += "<td>";
							// Colon separating the hour box from the minute box, which repeats the
							// hour structure.
							html += "<b>&nbsp;:&nbsp;</b>";
							html += "</td>";


							html += "<td>";
							html += "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">";

							html += "<tr>";
							html += "<td>";
							html += "<input type=\"text\" value=\"12\" style=\"text-align:center;width:25px;height:23px;\" />";

							html += "</td>";
					
							html += "<td>";
								html += "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">";

									html += "<tr>";
										html += "<td valign=\"middle\"><img style=\"cursor:pointer; margin-left: 1px; border: 1px solid lightgrey; padding: 1px 0px; background-color: white;\"";

											html += "src=\"" + ResourceDealer.GetResourceLink("arrow_increment.gif", "DateTimeControl") + "\" ";
											html += " /></td>";

									html += "</tr>";
									html += "<tr>";
										html += "<td style='height: 2px;'></td>";

									html += "</tr>";
									html += "<tr>";

									html += "<td valign=\"middle\"><img style=\"cursor:pointer; margin-left: 1px; border: 1px solid lightgrey; padding: 1px 0px; background-color: white;\"";

										html += "src=\"" + ResourceDealer.GetResourceLink("arrow_decrement.gif", "DateTimeControl") + "\" ";
										html += " /></td>";
										html += "</tr>";

									html += "</table>";

								html += "</td>";

							html += "</tr>";

							html += "</table>";

						html += "</td>";

						html += "</tr>";

						html += "</table>";

					html += "</td>";
						// Two trailing empty cells complete the time row.
						html += "<td></td>";

						//handle the longest time string with am/pm
						html += "<td></td>";

						html += "</tr>";

						html += "</table>";
						
				}

				html += "</td>";

			html += "</tr>";

			html += "</table>";

			return html;

		}

	}
	#endregion

}
