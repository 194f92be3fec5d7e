using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;

using ComponentArt.Web.UI;

using Brareza.WebControls;
using Brareza.WebControls.Secure;


namespace Brareza.WebControls
{
	#region Designer for DiagramControl

	/// <summary>
	/// Design time representation of the <see cref="DiagramControl"/> that
	/// renders a generic html version to display in the Designer.
	/// </summary>
	/// <remarks>This is to not distract the application editor with process monitoring information.</remarks>
	internal class DiagramControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				html = GenerateControlDesignHTML();

				TempFile tempFile = new TempFile(this.ViewControl, "DiagramControlDesign.jpg");

				html = html.Replace(ResourceDealer.GetResourceLink("DiagramControlDesign.jpg", "DiagramControl"), tempFile.FileName);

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


		
		private string GenerateControlDesignHTML()
		{

			string html = "";
			
			DiagramControl objDiagramControl = (DiagramControl)this.Component;

			//make the horizontal scrollbar be placed horizontally on the page.
			html += "<span style=\"display:inline-block;\">\r\n";

			//display the grid Border
			html += "<div class=\"DiagramControlWithBorder\" style=\"height:" + objDiagramControl.Height.ToString();
			html += ";width:" + objDiagramControl.Width.ToString();
			html += ";overflow:hidden;\">\r\n";
			html += "<img src=\"" + ResourceDealer.GetResourceLink("DiagramControlDesign.jpg", "DiagramControl") + "\" width=\"485\" height=\"153\" />\r\n";
			html += "</div>\r\n</span>\r\n";

			return html;

		}

	}
	#endregion





	#region Designer for BreadCrumbControl

	/// <summary>
	/// Design time representation of the <see cref="BreadCrumbControl"/> that
	/// renders a generic html version to display in the Designer.
	/// </summary>
	/// <remarks>This is to not distract the application editor with process monitoring information.</remarks>
	internal class BreadCrumbControlDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				html = GenerateControlDesignHTML();

				TempFile tempFile = new TempFile(this.ViewControl, "BreadCrumbControlDesign.jpg");

				html = html.Replace(ResourceDealer.GetResourceLink("BreadCrumbControlDesign.jpg", "BreadCrumbControl"), tempFile.FileName);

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



		private string GenerateControlDesignHTML()
		{

			string html = "";

			BreadCrumbControl objBreadCrumbControl = (BreadCrumbControl)this.Component;

			//make the horizontal scrollbar be placed horizontally on the page.
			html += "<span style=\"display:inline-block;\">\r\n";

			//display the grid Border
			html += "<div class=\"BreadCrumbControlWithBorder\" style=\"height:" + objBreadCrumbControl.Height.ToString();
			html += ";width:" + objBreadCrumbControl.Width.ToString();
			html += ";overflow:hidden;\">\r\n";
			html += "<img src=\"" + ResourceDealer.GetResourceLink("BreadCrumbControlDesign.jpg", "BreadCrumbControl") + "\" width=\"1559\" height=\"22\" />\r\n";
			html += "</div>\r\n</span>\r\n";

			return html;

		}

	}
	#endregion


	#region Designer for AccordionControl

	/// <summary>
	/// Design time representation of the <see cref="AccordionControl"/> that
	/// renders a generic html version to display in the Designer.
	/// </summary>
	/// <remarks>This is to not distract the application editor with process monitoring information.</remarks>
	internal class AccordionControlDesigner : ContainerControlDesigner
	{
		
		public override Style FrameStyle
		{
			get
			{
				Style style = base.FrameStyle;

				style.BackColor = Color.FromArgb(234, 234, 248);
				style.BorderColor	= Color.FromArgb(145, 155, 156);
				style.BorderWidth	= Unit.Pixel(1);
				style.BorderStyle	= BorderStyle.Solid;

				return style;
			}
		}

		public override string FrameCaption
		{
			get
			{
				return base.FrameCaption;
			}
		}

	}
	#endregion
}
