/*
 * Gives StatusButtonPanel its design-time behaviour. It waits for load to complete before
 * producing design HTML and refreshes that HTML after each component change. It also writes the
 * control's inner markup by hand, one Button element per PanelButton.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Xml;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.Util;

namespace Brareza.Common.UI.Controls
{
	public class StatusButtonPanelDesigner : ControlDesigner
    {
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			SetViewFlags(ViewFlags.DesignTimeHtmlRequiresLoadComplete,true);
		}

		public override string GetPersistenceContent()
		{
			StringWriter stringWriter = new StringWriter();
			XmlWriter xmlWriter = new XmlTextWriter(stringWriter);
			

			StatusButtonPanel panel = (StatusButtonPanel)Component;

			foreach (PanelButton button in panel.Buttons)
			{
				xmlWriter.WriteStartElement("Button");

				if (button.ID != null)
				{
					xmlWriter.WriteAttributeString("id",button.ID);
				}

				if (button.Text != null)
				{
					xmlWriter.WriteAttributeString("text",button.Text);
				}

				// Enabled and Visible are written only when false, lowercased to "false", so their
				// default true values stay out of the markup.
				if (!button.Enabled)
				{
					xmlWriter.WriteAttributeString("enabled",button.Enabled.ToString().ToLower());
				}

				if (!button.Visible)
				{
					xmlWriter.WriteAttributeString("visible", button.Visible.ToString().ToLower());
				}

				// Custom attributes are copied by name, and a null value is skipped.
				foreach(string attributeName in button.Attributes.Keys)
				{
					string attributeValue = button.Attributes[attributeName];
					if (attributeValue != null)
					{
						xmlWriter.WriteAttributeString(attributeName,
							attributeValue);
					}
				}

				xmlWriter.WriteEndElement();
			}

			// No root element is written, so the result is a run of sibling Button elements.
			return stringWriter.GetStringBuilder().ToString();
		}

		public override void OnComponentChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs ce)
		{
			base.OnComponentChanged(sender, ce);
			UpdateDesignTimeHtml();
		}
	}
}
