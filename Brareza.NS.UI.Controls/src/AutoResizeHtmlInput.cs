using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Drawing;	

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Html input button that widens itself to fit its value.
	/// </summary>
	public class AutoResizeHtmlInput : HtmlInputButton
	{
		/// <summary>
		/// Holds the minimium button width
		/// </summary>
		private int m_iMinWidth;

		/// <summary>
		/// Sets the default values of the custom properties
		/// </summary>
		public AutoResizeHtmlInput()
		{
			// Default minimum width; CalculateButtonWidth never returns less than this.
			m_iMinWidth = 70;
		}

		#region Custom Properties
		/// <summary>
		/// Sets and gets the minimium width of the button
		/// </summary>
		public int MinWidth
		{
			get
			{
				return m_iMinWidth;
			}
			set
			{
				m_iMinWidth = value;
			}
		}

		#endregion

		#region Events overrides

		/// <summary>
		/// Initializes the button
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}

		/// <summary>
		/// Calculates how wide the button with the current text
		/// </summary>
		private float CalculateButtonWidth()
		{
			// Storage for the calculations
			float fTotal = 0;

			// Get the text without the markupp
			string sNoMarkupText = Value;
			// Only these exact lowercase tags are stripped from Value, so "<B>" or a tag with
			// attributes still counts toward the measured width.
			sNoMarkupText = sNoMarkupText.Replace("<u>", "");
			sNoMarkupText = sNoMarkupText.Replace("</u>", "");
			sNoMarkupText = sNoMarkupText.Replace("<b>", "");
			sNoMarkupText = sNoMarkupText.Replace("</b>", "");
			sNoMarkupText = sNoMarkupText.Replace("<i>", "");
			sNoMarkupText = sNoMarkupText.Replace("</i>", "");

			// Create the font
			Font objFont = new	Font("Verdana", 14);

			// Create the image with an explicit 32 bit pixel format 
			// since JPG and GIF are not supproted by .Net's GDI
			System.Drawing.Bitmap objImg = new System.Drawing.Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			// Create the graphics place
			System.Drawing.Graphics objGraphics = System.Drawing.Graphics.FromImage(objImg);

			// Calculate how long the string is gonna be
			System.Drawing.SizeF objSize = objGraphics.MeasureString(sNoMarkupText, objFont);

			// Make sure the width is never less then the minimum button width
			fTotal = (objSize.Width > MinWidth) ? objSize.Width : MinWidth;

			// Return the total width
			return fTotal;
		}

		/// <summary>
		/// Takes the PreRender event and resizes the button right before the 
		/// page gets rendered
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// Build the script that will set the width of the button client side
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<script language='javascript'>");

			// Variable that will hold what the buttons width should be
			float fWidth = 0;

			// Make sure the button width is at least the minimum defined width
			fWidth = (fWidth > MinWidth) ? fWidth : MinWidth;		// This button needs to be wider than the minimum button width

			// Calculate the width needed for the given button string
			fWidth = CalculateButtonWidth();

			// Browser independent checks, if all fail then the navigator does not support the style attribute
			sb.AppendFormat("if (isNaN('{0}'))\n", fWidth);
			sb.Append("{\n");
			// The width is formatted with the current culture. Under a comma decimal separator,
			// e.g. "92,25", isNaN is true and only the whole part "92" is used.
			sb.AppendFormat("var iIndex = '{0}'.indexOf(',');\n", fWidth);
			sb.AppendFormat("if (iIndex != -1)\n");
			sb.AppendFormat("var fMax = '{0}'.substr(0, iIndex);\n", fWidth);
			sb.AppendFormat("document.getElementById('" + this.ClientID + "').style.width = {0};", "fMax");
			sb.Append("}\n");
			sb.Append("else\n");
			sb.Append("{\n");
			sb.AppendFormat("document.getElementById('" + this.ClientID + "').style.width = \"{0}\";", fWidth);
			sb.Append("}\n");
			
			sb.Append("</script>");

			// A key built from the ClientID lets several inputs on one page each register a
			// script, while a repeat call for the same input is ignored. The script runs after the
			// input is rendered, so it can find it by its client id.
			this.Page.RegisterStartupScript("ButtonProperties" + this.ClientID, sb.ToString());
		}
		#endregion
	}
}
