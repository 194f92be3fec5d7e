/*
 * Shows a DateTimeCtrl in the designer as a plain text input, built into a string, that displays
 * the control's current value, width and height.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Web.UI;
using System.Web.UI.Design;

namespace Brareza.Common.UI
{
	[Guid("9547BBA7-5A3C-45cb-B0E8-28157FCA808E")]
	public class DateTimeCtrlDesigner : ControlDesigner
	{
		public DateTimeCtrlDesigner() { }

		public override string GetDesignTimeHtml()
		{
			DateTimeCtrl	ctrl	= (DateTimeCtrl)Component;
			StringWriter	output	= new StringWriter();
			HtmlTextWriter	writer	= new HtmlTextWriter(output);

			writer.WriteBeginTag("input");
			writer.WriteAttribute("type", "text", false);
			// True HTML-encodes the value; "type" is a fixed literal, so it is written unencoded.
			writer.WriteAttribute("value", ctrl.Value.ToString(), true);
			writer.WriteAttribute("width", ctrl.Width.ToString(), true);
			writer.WriteAttribute("height", ctrl.Height.ToString(), true);
			writer.Write(HtmlTextWriter.TagRightChar);
			writer.WriteEndTag("input");

			return output.ToString();
		}
	}
}
