/*
 * Produces the design-time HTML for a BrireRenLabelEx: the label renders itself into an in-memory
 * writer, and the captured markup is returned to the designer.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Resources.Tools;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI.Controls
{
	[
	Obsolete("Please use .Net or Brareza.WebControls labels instead.")
	]
	public class BrireRenLabelExDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			// The cast assumes the designer is attached only to BrireRenLabelEx components, and
			// any other component type throws InvalidCastException here.
			BrireRenLabelEx lab = (BrireRenLabelEx) this.Component;
			StringWriter strWriter = new StringWriter();
			HtmlTextWriter txtWriter = new HtmlTextWriter(strWriter);
			lab.RenderControl(txtWriter);
			return strWriter.ToString();
		}

		public BrireRenLabelExDesigner()
		{
		}
	}
}
