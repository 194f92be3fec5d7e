using System;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.UI.TaskControls
{
    /// <summary>
    /// Provides methods and properties to access the data and html for displaying a
    /// status bar.
    /// </summary>
    [Guid( "f7a7b53c-6817-4c1d-944a-33b1d74519be" )]
    public class StatusBar
    {
        // Internal variables
        private string _detailText = string.Empty;

        /// <summary>
        ///     Default constructor
        /// </summary>
        public StatusBar()
        {
        }

        /// <summary>
        ///     Obsolete constructor. Use the overridden version instead.
        /// </summary>
        /// <param name="greenPercent">State value indicating how much have been completed</param>
        /// <param name="redPercent">State value indicating how much failed</param>
        /// <param name="whitePercent">State value indicating how much have not been completed</param>
        /// <param name="detailText">Text to display about the status</param>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the constructor having 5 paramaters.")]
        public StatusBar( int greenPercent, int redPercent, int whitePercent, string detailText ) :
            this( greenPercent, redPercent, 0, whitePercent, detailText )
        {
        }

        /// <summary>
        ///     Constructor to pass all the data for the status to display
        /// </summary>
        /// <param name="greenPercent">State value indicating how much have been completed</param>
        /// <param name="redPercent">State value indicating how much failed</param>
        /// <param name="grayPercent">State value indicating how much were replicated</param>
        /// <param name="whitePercent">State value indicating how much have not been completed</param>
        /// <param name="detailText">Text to display about the status</param>
        public StatusBar( int greenPercent, int redPercent, int grayPercent, int whitePercent, string detailText )
        {
            GreenPercent = greenPercent;
            RedPercent = redPercent;
            WhitePercent = whitePercent;
            GrayPercent = grayPercent;
            _detailText = detailText;
        }

        public int GreenPercent { get; set; }

        public int RedPercent { get; set; }

        public int WhitePercent { get; set; }

        public int GrayPercent { get; set; }

        public string DetailText
        {
            get
            {
                return _detailText;
            }
            set
            {
                _detailText = value;
            }
        }

        /// <summary>
        ///     HTML format for rendering a status bar.
        /// </summary>
        public virtual string StatusHtmlTemplate
        {
            get
            {
                return GetHtmlTemplate();
            }
        }

        /// <summary>
        ///     Returns the default HTML format for rendering a status bar.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut( "Performance critical" )]
        internal static string GetHtmlTemplate()
        {
            // The third placeholder is the gray (replicated) percent, not the white percent.
            return @"<table cellpadding='0' cellspacing='0' style='width:100%;' title='{4}'>
	<tr>
		<td style='width: 102px'>
			<table cellpadding='0' cellspacing='0' style='width: 102px'>
				<tr>
					<td><img src='/Brareza/TaskManagement/images/progress_end.gif' /></td>
					<td style='background:url(/Brareza/TaskManagement/images/progress_mid.gif); padding-top: 1px;width: {0}px;'><div style='height: 10px; background:url(/Brareza/TaskManagement/images/success.gif); width: {0}px;'></div></td>
					<td style='background:url(/Brareza/TaskManagement/images/progress_mid.gif); padding-top: 1px;width: {1}px;'><div style='height: 10px; background:url(/Brareza/TaskManagement/images/failure.gif); width: {1}px;'></div></td>
					<td style='background:url(/Brareza/TaskManagement/images/progress_mid.gif); padding-top: 1px;width: {2}px;'><div style='height: 10px; background:url(/Brareza/TaskManagement/images/replicated.gif); width: {2}px;'></div></td>
					<td style='background-color: white;'><div style='height: 13px; background:url(/Brareza/TaskManagement/images/progress_mid.gif); width: {3}px;'></div></td>
					<td><img src='/Brareza/TaskManagement/images/progress_end.gif' /></td>
				</tr>
			</table>
		</td>
		<td><span style='padding-left:4px;'><nobr>{4}</nobr></span></td>
	</tr>
</table>";
        }

        /// <summary>
        ///     Writes out the HTML that represents the status bar
        /// </summary>
        /// <param name="table">a textwriter to the response stream to write out the status bar</param>
        public void WriteStatusBarHtml( TextWriter table )
        {
            // Argument order must match the template: green, red, gray, white, then the detail
            // text, which is used both as tooltip and label.
            table.WriteLine( StatusHtmlTemplate, GreenPercent, RedPercent, GrayPercent, WhitePercent, _detailText );
        }

        /// <summary>
        ///     Returns the HTML string that represents the status bar.
        /// </summary>
        public string GetStatusBarHtml()
        {
            StringWriter writer = new StringWriter();
            WriteStatusBarHtml( writer );
            return writer.ToString();
        }
    }
}
