/*
 * A text box attribute control that widens itself to 95 percent, and on render writes a script
 * that sets its inner text box to 250 pixels high once the page has loaded.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.Resource;
using Brareza.NS.Exceptions;

using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// Summary description for LargeTextArea.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("1A3490AB-4566-4fad-86DC-050F0E4D5A2A")]
	public class LargeTextArea : TextBoxAttributeControl
	{
		public LargeTextArea(Guid dataClassGuid, string dataClassName, DataClassColumnPresentation dcColumnPres, string columnName, string columnSqlType, bool bAllowNulls, bool bReadOnly, string description, string dataMask ) : base(dataClassGuid, dataClassName, dcColumnPres, columnName, columnSqlType, bAllowNulls, bReadOnly, description, dataMask)
		{
			this.m_attributeWidth = Unit.Percentage(95);
		}


		protected override void Render(HtmlTextWriter writer)
		{
			// The function body's braces are doubled because the text passes through
			// String.Format; {0} is the function name prefix and {1} the element id.
			string sScript = @"
				<script language='jscript'>
					window.attachEvent('onload', {0}_Resize);

					function {0}_Resize()
					{{
						var objElem = document.getElementById('{1}');
					    objElem.style.height = '250px';
						return true;
					}}
				</script>";

			// The client id becomes part of a script function name, so spaces and hyphens are
			// turned into underscores; for example, 'ctl-1 a' gives the function 'ctl_1_a_Resize'.
			string sFunctionName = this.m_attributeTxt.ClientID.Replace(" ", "_");

			sFunctionName = sFunctionName.Replace("-", "_");

			sScript = System.String.Format(sScript, sFunctionName, this.m_attributeTxt.ClientID);

			writer.Write(sScript);

			base.Render (writer);
		}
	}
}
