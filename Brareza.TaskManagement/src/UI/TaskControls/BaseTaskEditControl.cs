/*
 * A base class for task edit controls that wraps child output in optional scripts. Subclasses
 * supply these scripts through PreRenderScript and PostRenderScript. SaveTaskValues and
 * ResetControl first store the task and ensure child controls exist, then call the OnSave or
 * OnReset that each subclass implements.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Brareza.TaskManagement.UI.TaskControls
{
	[Guid("5aa5564d-927b-451a-8194-2d607d7a628f")]
	public abstract class BaseTaskEditControl : WebControl, INamingContainer, ITaskEditControl
	{
        public BaseTaskEditControl()
		{
		}

		virtual protected void PreRenderScript( StringWriter wr ) { }
		virtual protected void PostRenderScript( StringWriter wr ) { }

		protected IBaseTask m_task;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			EnsureChildControls();
		}

		protected override void Render( HtmlTextWriter writer )
		{
			// Each script tag is written only when the override produced text; the default
			// overrides write nothing, so no tags appear.
			StringWriter preRenderScript = new StringWriter();
			PreRenderScript( preRenderScript );
			string preRenderStr = preRenderScript.ToString();
			if ( string.Empty != preRenderStr )
			{
				writer.WriteLine( "<script type=\"text/javascript\">" );
				writer.WriteLine( preRenderStr );
				writer.WriteLine( "</script>" );
			}

			RenderChildren(writer);

			StringWriter postRenderScript = new StringWriter();
			PostRenderScript( postRenderScript );
			string postRenderStr = postRenderScript.ToString();
			if ( string.Empty != postRenderStr )
			{
				writer.WriteLine( "<script type=\"text/javascript\">" );
				writer.WriteLine( postRenderStr );
				writer.WriteLine( "</script>" );
			}
		}

		public virtual void SetTaskInstance( IBaseTask task )
		{
			m_task = task;
		}

		public virtual void SaveTaskValues(IBaseTask task )
		{
			m_task = task;
			// Child controls must exist before OnSave reads values from them.
			EnsureChildControls();
			OnSave();	
		}

		public virtual void ResetControl( IBaseTask task )
		{
			m_task = task;
			// Child controls must exist before OnReset writes values into them.
			EnsureChildControls();
			OnReset();
		}

		protected abstract void OnSave();
		protected abstract void OnReset();

        public virtual string ControlDescription
        {
            get
            {
                return Resources.GetString( "options" );
            }
        }
	}
}
