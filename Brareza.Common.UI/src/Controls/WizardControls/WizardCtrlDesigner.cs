using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls.WizardControls
{
	[Guid("9E1791C3-BDC6-4505-8BC8-E75FB764CBA8")]	// VS.NET Guid
	public class WizardCtrlDesigner : ControlDesigner, INamingContainer
	{
		// Fields
		private WizardCtrl m_wizardCtrl = null;

		// Methods
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
			
			// Stays null if the component is not a WizardCtrl. GetDesignTimeHtml assumes a
			// WizardCtrl.
			m_wizardCtrl = component as WizardCtrl;
			
			// Indicates that the designer's Web control tag should be replaced with its rendered
			// output after it loads and processes postback data
			SetViewFlags(ViewFlags.DesignTimeHtmlRequiresLoadComplete, true);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Used when there is nothing to show, so the designer still draws a visible box.
		/// </summary>
		protected override string GetEmptyDesignTimeHtml()
		{
			return CreatePlaceHolderDesignTimeHtml();
		}

		public override string GetDesignTimeHtml()
		{
			string designTimeHtmlText = null;
			
			// if no pages exist, just display a "place holder" message to the user
			if (m_wizardCtrl.WizardPages.Count == 0)
			{
				designTimeHtmlText = GetEmptyDesignTimeHtml();
			}
			else
			{
				// render HTML for child controls, which includes the wizard page and its child controls
				StringWriter stringWriter = new StringWriter();
				HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
				// Renders the live control, so the designer shows the current pages as they would
				// appear at run time.
				m_wizardCtrl.RenderControl(htmlWriter);
				designTimeHtmlText = stringWriter.ToString();
			}

			return designTimeHtmlText;
		}
	}
}
