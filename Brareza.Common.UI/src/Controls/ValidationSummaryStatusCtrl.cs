/*
 * Renders error, warning and status boxes as preformatted HTML. In design mode it shows fixed
 * sample boxes. At run time the error list combines messages added to ErrorMessages with the
 * ErrorMessage of every page validator whose IsValid is false, and each category is written only
 * when it has at least one item. Items become li markup in BuildListItems and are placed into
 * format strings keyed by the control's UniqueID.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SCG = System.Collections.Specialized;

namespace Brareza.Common.UI.Controls
{
	[Guid("0B0B37B5-BA97-4995-BF42-8640A051CE35")]
	[DefaultProperty("Text"), ToolboxData("<{0}:ValidationSummaryStatusCtrl runat=server></{0}:ValidationSummaryStatusCtrl>")]
	public class ValidationSummaryStatusCtrl : System.Web.UI.WebControls.WebControl
	{
		#region Members

		protected SCG.StringCollection		m_strcollErrors		= new SCG.StringCollection();
		protected SCG.StringCollection		m_strcollWarnings	= new SCG.StringCollection();
		protected SCG.StringCollection		m_strcollStatus		= new SCG.StringCollection();

		protected Label lblErrors;
		protected Label lblStatus;

		#endregion Members

		#region Constants

		/// <summary>
		/// In each format, {0} is the id prefix, {1} the list item markup and {2} the CSS display
		/// value.
		/// </summary>
		private const string constErrorsFmt = "\r\n\t\t<div id='{0}_divError' class='frameErrorMessage' style='DISPLAY: {2};'>\r\n\t\t\t<table  cellspacing='0' cellpadding='0'>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t<td valign='top'><IMG src='/Brareza/images/Ani-Critical.gif' border='0'></td>\r\n\t\t\t\t\t<td width='100%'>\r\n\t\t\t\t\t\t<ul style='margin-bottom:0px;'>\r\n\t\t\t\t\t\t\t{1}\r\n\t\t\t\t\t\t</ul>\r\n\t\t\t\t\t</td>\r\n\t\t\t\t</tr>\r\n\t\t\t</table>\r\n\t\t</div>\r\n";

		private const string constWarningsFmt = "\r\n\t\t<div id='{0}_divWarning' class='frameWarningMessage' style='DISPLAY: {2};'>\r\n\t\t\t<table cellspacing='0' cellpadding='0'>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t<td valign='top'><IMG src='/Brareza/images/icn20Exclaim.gif' border='0'></td>\r\n\t\t\t\t\t<td width='100%'>\r\n\t\t\t\t\t\t<ul style='margin-bottom:0px;'>\r\n\t\t\t\t\t\t\t{1}\r\n\t\t\t\t\t\t</ul>\r\n\t\t\t\t\t</td>\r\n\t\t\t\t</tr>\r\n\t\t\t</table>\r\n\t\t</div>\r\n";

		private const string constStatusFmt = "\r\n\t\t<div id='{0}_divStatus' class='frameStatusMessage' style='DISPLAY: {2}'>\r\n\t\t\t<table cellspacing='0' cellpadding='0'>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t<td valign='top'><IMG src='/Brareza/images/icn20Info.gif' border='0'></td>\r\n\t\t\t\t\t<td width='100%'>\r\n\t\t\t\t\t\t<ul style='margin-bottom:0px;'>\r\n\t\t\t\t\t\t\t{1}\r\n\t\t\t\t\t\t</ul>\r\n\t\t\t\t\t</td>\r\n\t\t\t\t</tr>\r\n\t\t\t</table>\r\n\t\t</div>\r\n";
		#endregion Constants

		#region Functionality

		public SCG.StringCollection ErrorMessages 
		{  
			get
			{
				return m_strcollErrors;
			}
		}

		public SCG.StringCollection WarningMessages 
		{  
			get
			{
				return m_strcollWarnings;
			}
		}

		public SCG.StringCollection StatusMessages 
		{  
			get
			{
				return m_strcollStatus;
			}
		}

		#endregion Functionality

		#region Methods

		protected override void Render(HtmlTextWriter output)
		{
			// Site is non-null with DesignMode true when the control is hosted in a designer. The
			// samples then show one box with two items and two boxes with a single item.
			if (Site != null && Site.DesignMode)
			{
				output.Write(constErrorsFmt, UniqueID, "<li class='err'>Error 1</li><li class='err'>Error 2</li>", "block");
				output.Write(constWarningsFmt, UniqueID, "<li class='warnOne'>Warning 1</li>", "block");
				output.Write(constStatusFmt, UniqueID, "<li class='statusOne'>Status 1</li>", "block");
			}
			else
			{
				// Copying into a fresh collection keeps validator messages out of m_strcollErrors,
				// so a second Render does not duplicate them.
				SCG.StringCollection errors = new SCG.StringCollection();

				// append manually added errors
				foreach (String m_strErrors in m_strcollErrors)
				{
					errors.Add(m_strErrors);
				}

				// append Validator errors
				foreach (IValidator validator in Page.Validators)
				{
					// Manually added errors come first, followed by failed validators in the order
					// the page holds them.
					if (!validator.IsValid)
					{
						errors.Add(validator.ErrorMessage);
					}
				}

				string strErrs = BuildListItems(errors, "err", "errOne");
				// A null result means the category is empty, so its box is omitted entirely rather
				// than hidden.
				if (strErrs != null)
				{
					output.Write(constErrorsFmt, UniqueID, strErrs, "block");
				}
			
				string strWarns = BuildListItems(m_strcollWarnings, "warn", "warnOne");
				if (strWarns != null)
				{
					output.Write(constWarningsFmt, UniqueID, strWarns, "block");
				}

				string strStatus = BuildListItems(m_strcollStatus, "status", "statusOne");
				if (strStatus != null)
				{
					output.Write(constStatusFmt, UniqueID, strStatus, "block");
				}
			}
		}

		/// <summary>
		/// returns null if the collection is empty
		/// </summary>
		private string BuildListItems(SCG.StringCollection strItems, string strListItemClass, string strListItemClassOne)
		{
			// Starts as null so an empty collection returns null. += treats a null string as
			// empty, so the first append works. Two errors both get err, while a single one gets
			// errOne, and each item is HTML-encoded.
			String strRetVal = null;

            if( strItems.Count > 1 )
			{
				foreach (String s1 in strItems)
				{
					strRetVal += string.Format("<LI class='{0}'>{1}</LI>", strListItemClass, HttpUtility.HtmlEncode(s1));
				}
			}	
			else if (strItems.Count == 1)
			{
				strRetVal += string.Format("<LI class='{0}'>{1}</LI>", strListItemClassOne, HttpUtility.HtmlEncode(strItems[0]) );
			}
			
			return strRetVal;
		}

		#endregion Methods
	}
}
