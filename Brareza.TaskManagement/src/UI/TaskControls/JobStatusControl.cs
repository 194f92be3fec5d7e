/*
 * Builds a flat, indented list of a task instance's job status tree, with links into each node's
 * details. The Load handler loads a JobStatusInfo for the instance and walks the tree depth-first,
 * adding one list item per node. Each item holds a hidden drilldown URL and a four-column table: a
 * status icon, the indented node name, an optional open-job or open-task link, and a progress
 * link. Render then writes the client script that those links and list double-clicks call. The
 * task instance must be set before Load runs, because Load reads its guids.
 */
using System;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Common;
using Brareza.WebControls;
using System.Runtime.InteropServices;
using System.IO;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.UI.Web;
using System.Security.Principal;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.UI.Jobs;
using Brareza.NS.ItemManagement;
using System.Runtime;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// Interface for jobs to be displayed easily the server run status.
	/// </summary>
	public class JobStatusControl : HtmlListControl
	{
        protected ITaskExecutionInstance m_taskInstance = null;
        /// <summary>
        /// The setter lets an owner supply the instance after construction, as long as it does so
        /// before Load.
        /// </summary>
        public ITaskExecutionInstance TaskInstance
        {
            get
            {
                return m_taskInstance;
            }
            set
            {
                m_taskInstance = value;
            }
        }

		/// <summary>
		/// Constructor which takes the task instance
		/// </summary>
		/// <param name="taskInstance"></param>
		public JobStatusControl(ITaskExecutionInstance taskInstance)
		{
		    // May be null here if the owner assigns TaskInstance later but before Load.
		    m_taskInstance = taskInstance;
			Load += new EventHandler(JobStatusControl_Load);
		}

		/// <summary>
		/// Loads the job status and adds its items to the control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void JobStatusControl_Load(object sender, EventArgs e)
		{
            // Dereferences the instance, so a null TaskInstance at Load throws here.
            JobStatusInfo jobStatInfo = new JobStatusInfo(m_taskInstance.TaskInstanceGuid, m_taskInstance.TaskVersionGuid);
            // Fills the tree before JobStatusRoot is read below.
            jobStatInfo.Load();

            // The root node itself is never shown, only its subnodes and their descendants.
            for (int i = 0; i < jobStatInfo.JobStatusRoot.SubNodes.Count; i++)
            {
                AddJobStatusItem(jobStatInfo.JobStatusRoot.SubNodes[i]);
            }

			// Names the double-click function that Render defines, so the two must keep the same
			// ClientID-based name.
			ClientSideDblClickFunction = ClientID + "NodeDblClick";
		}

        /// <summary>
        /// Reads the job status tree and adds the items to the control.
        /// </summary>
        /// <param name="jobStatusNode">Node that represents the item that is being added to the control.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        protected void AddJobStatusItem(JobStatusNode jobStatusNode)
        {
            // Create an item
            HtmlListControlItem item = new HtmlListControlItem();
            
            // Add the row to the control
            AddItem(item);

            // The drilldown Url used by ClientSideDblClickFunction and the GoTo Url links
            HiddenInputCtrl drilldownValue = new HiddenInputCtrl();
            // The client script finds this input by ClientID, the item index and this suffix, so
            // renaming the ID breaks the double-click lookup.
            drilldownValue.ID = "drilldownUrl";
            item.Controls.Add(drilldownValue);
            drilldownValue.Value = jobStatusNode.DrilldownUrl;

            // The code below indexes Rows[0].Cells[0] through Cells[3], so this table needs one
            // row of four cells.
            Table table = TableHelper.Create("rowlayout", 4, 1, item.Controls);
            table.CellPadding = table.CellSpacing = 0;
            table.Width = Unit.Percentage(100d);

            // The icon column is fixed at 20px and the name column takes 45%, so the link and
            // progress columns share the rest.
            table.Rows[0].Cells[0].Width = Unit.Pixel(20);
		    table.Rows[0].Cells[1].Width = Unit.Percentage(45d);

            // The image control
            if (String.Empty != jobStatusNode.StatusIconUrl)
            {
                Image imageControl = new Image();
                imageControl.ID = "i";
                table.Rows[0].Cells[0].Controls.Add(imageControl);
                imageControl.ImageUrl = jobStatusNode.StatusIconUrl;
            }
            else
            {
                // A non-breaking space keeps the empty icon cell the same height and width as
                // cells that show an icon.
                table.Rows[0].Cells[0].Text = "&nbsp;";
            }

            {
                // The server run result node
                Literal literalControl = new Literal();
                literalControl.ID = "l";
                table.Rows[0].Cells[1].Controls.Add(literalControl);
                // Each tree level indents by 20px, and the first level gets none. For example,
                // Depth 1 gives 0px and Depth 3 gives 40px. The icon URL is attribute-encoded and
                // the text is HTML-encoded.
                literalControl.Text =
                    "<span style=\"vertical-align: middle; padding-left: " + ((jobStatusNode.Depth - 1) * 20) + "px\"><img src=\"" + HttpUtility.HtmlAttributeEncode(jobStatusNode.JobDisplayNode.IconUrl) + "\" /></span>" +
                    "<span style=\"vertical-align: middle; padding-left: 4px\">" + HttpUtility.HtmlEncode(jobStatusNode.JobDisplayNode.Text) + "</span>";

                Guid itemGuid;
                TaskVersionGuid taskVerGuid;
                bool isJob;
                // The open link is added only when the node names a task version and that version
                // resolves to an existing task item.
                if (jobStatusNode.JobDisplayNode.IsTaskTypeNode(out taskVerGuid) && IsDisplayableTask(taskVerGuid, out itemGuid, out isJob))
                {
                    literalControl = new Literal();
                    literalControl.ID = "l2";
                    table.Rows[0].Cells[2].Controls.Add(literalControl);
                    // Passing null as the second argument makes the script take its hyperlink
                    // branch and open the item page URL directly. The link text comes from the
                    // openJob or openTask resource, lower-cased with the invariant culture.
                    literalControl.Text = "<a style=\"vertical-align:middle;color:grey\" href=\"#\" onclick=\"" + ClientID + "NodeDblClick('/Brareza/Console/ItemPage.aspx?ItemGuid=" + itemGuid + "', null); return false;\" target=\"_blank\">" + Resources.GetString(isJob ? "openJob" : "openTask").ToLower(CultureInfo.InvariantCulture) + "</a>";
                }

                // The percent success/failure
                if (String.Empty != jobStatusNode.Progress)
                {
                    // The progress text sits in the right-aligned last column.
                    literalControl = new Literal(); literalControl.ID = "l3";
                    table.Rows[0].Cells[3].Controls.Add(literalControl);
                    table.Rows[0].Cells[3].HorizontalAlign = HorizontalAlign.Right;
                    // The URL sits in a JavaScript string inside an onclick attribute, so it is
                    // JavaScript-encoded first and attribute-encoded second.
                    string hyperLink = String.Format(@"<a style=""vertical-align:middle"" href=""#"" onclick=""{0}('{1}', null); return false;"" target=""_blank"">{2}</a>", ClientID + "NodeDblClick", HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(jobStatusNode.DrilldownUrl)), jobStatusNode.Progress);
                    literalControl.Text = hyperLink;
                }
            }
            // The subnodes of the server run
            for (int i = 0; i < jobStatusNode.SubNodes.Count; i++)
            {
                // Recursion puts each node's descendants straight after it, which gives the list
                // its tree order.
                AddJobStatusItem(jobStatusNode.SubNodes[i]);
            }
        }

        /// <summary>
        /// Sets the outputs to Guid.Empty and false before any return. It returns false for a null
        /// or empty version guid, for a version the cache cannot find, and when no IBaseTask is
        /// found for the item guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static bool IsDisplayableTask(TaskVersionGuid taskVerGuid, out Guid itemGuid, out bool isJob)
        {
            itemGuid = Guid.Empty;
            isJob = false;

            // Returns before the cache lookup when there is no version to resolve.
            if(taskVerGuid.IsNullOrEmpty())
            {
                return false;
            }

            try
            {
                // Maps the version guid to its item guid. Only a version-not-found exception is
                // turned into false, and any other exception propagates.
                itemGuid = ItemVersionCache.GetItemVersion(taskVerGuid.Guid).Guid;
            }
            catch (TaskManagement.Exceptions.ItemVersionNotFoundException)
            {
                return false;
            }

            // A null result means the item is missing or is not an IBaseTask, so no link is shown.
            IBaseTask task = Item.GetItem<IBaseTask>(itemGuid);

            if (null == task)
            {
                return false;
            }

            // The link is labelled as a job when the task also implements IBaseJob, and as a task
            // otherwise.
            isJob = !( task as IBaseJob == null );
            return true;
        }

        /// <summary>
        /// Renders some client-side script for double-clicking the tree nodes
        /// </summary>
        /// <param name="writer"></param>
	    protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            // The script follows the list markup. NodeDblClick takes two paths. With a non-null
            // obj, the first argument is an item index: it reads that item's hidden drilldown
            // input and does nothing when the input is empty. With a null obj, the first argument
            // is itself the URL. Both paths try top.windowManager.openDialog at 800x580. If that
            // call throws, OpenNewWindow opens a separate resizable window at the current window's
            // screen position.
            writer.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");

            // Script to open in a new window when the user preffers not to open it in an overlayed window
            writer.WriteLine(@"
                function {0}_OpenNewWindow(url,width,height)
                {{
                    var left = 0;
                    if(window.screenLeft)
                    {{
                        left = window.screenLeft;
                    }}
                    else if(window.screenX)
                    {{
                        left = window.screenX;
                    }}

                    var top = 0;
                    if(window.screenTop)
                    {{
                        top = window.screenTop;
                    }}
                    else if(window.screenX)
                    {{
                        top = window.screenX;
                    }}
                    
                    window.open(url, '_blank', 'location=no,menubar=no,width=' + width + ',height=' + height + ',left=' + left + ',top=' + top + ',resizable=yes');
                }}
				function {0}NodeDblClick( selectedIndex, obj )
				{{					
					// build the name of the hidden input that has our drilldown url
					var input = document.getElementById( '{0}_' + selectedIndex + '_drilldownUrl' );

					if(obj != null)
					{{
						//coming from double click.
					    if( 0 != input.value.length )
                        {{
                            try
                            {{
						        var drillDownInstanceViewWin = new TemporaryVirtualWindow(); 
								//if top.windowManager call fails then catch and open in an independent window
					            drillDownInstanceViewWin.m_window = top.windowManager.openDialog( input.value, '','800x580', drillDownInstanceViewWin.onWindowClose );
                            }}
                            catch(e)
                            {{
                                {0}_OpenNewWindow(input.value, 800, 580);
                            }}
                        }}
					}}
					else
					{{
                        try
                        {{
						    //coming from hyperlink, don't need to check the input value
						    var drillDownInstanceViewWin = new TemporaryVirtualWindow(); 
							//if top.windowManager call fails then catch and open in an independent window
					        drillDownInstanceViewWin.m_window = top.windowManager.openDialog( selectedIndex, '','800x580', drillDownInstanceViewWin.onWindowClose );
                        }}
                        catch(e)
                        {{
                            {0}_OpenNewWindow(selectedIndex, 800, 580);
                        }}

					}}                    
				}}", ClientID);

            // Closes the script block opened before the functions.
            writer.WriteLine("</script>");
        }
    }
}
