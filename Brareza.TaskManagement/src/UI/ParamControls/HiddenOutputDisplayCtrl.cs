/*
 * Implements the task-property display contract as a control that contributes nothing to the page.
 * Render writes no markup, Initialize ignores its arguments and ShouldDisplay always reports
 * false.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.DotNetLib. Xml ;
using Brareza.NS.UI ;
using Brareza.NS ;
using Brareza.TaskManagement.Data ;
using Brareza.TaskManagement.Common;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.ParamControls
{
    [System.Runtime.InteropServices.Guid("92620191-a586-4874-b189-d877342a492f")]
    public class HiddenOutputDisplayCtrl : WebControl, ITaskPropertyDisplayCtrl
    {
        /// <summary>
        /// Skips the base WebControl rendering, so not even an empty tag is written.
        /// </summary>
        protected override void Render( HtmlTextWriter writer )
        {
            // No Rendering
            return ;
        }

        #region ITaskProperyDisplayCtrl implementation
		public void Initialize( Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance )
		{
		}

		/// <summary>
		/// A constant false lets callers skip this property when deciding what to show.
		/// </summary>
		public bool ShouldDisplay
		{
            get { return false ; }
		}
        #endregion
	}
}
