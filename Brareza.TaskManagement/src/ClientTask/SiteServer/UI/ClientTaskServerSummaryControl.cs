/*
 * Renders a small label and value table for task servers: either totals across all task servers,
 * or the state of one server. It can also redraw itself through the BaseCallbackControl refresh
 * script. With an empty server GUID, OnLoad fills the table from TaskStatusData's device summary.
 * Otherwise it reads the first status row that TaskInformationAccess returns and builds a status
 * icon and text from flag bits. The GUID travels in the callback URL built by
 * AdditionalCallbackUrlParams and is read back in CreateChildControls when the control was made
 * without one.
 */
using System;
using System.Data;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using System.Diagnostics.CodeAnalysis;


namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
	[Guid("ec20832b-2fbb-41e6-8925-81c64602af42")]
	public class ClientTaskServerSummaryControl : BaseCallbackControl, INamingContainer
	{
		#region protected members
		/// <summary>
		/// True only when the GUID came through the constructor; CreateChildControls then keeps
		/// that GUID and does not read the query string.
		/// </summary>
		protected bool m_bServerGuidSet = false;
		protected Guid m_taskServerComputerGuid;
		/// <summary>
		/// Callback Url Params for the status control.
		/// </summary>
		protected override string AdditionalCallbackUrlParams
		{
			// Appends "&ClientTaskServersCallbackGuid=" plus the GUID in its hyphenated form after
			// the base parameters. ClientTaskServersCallbackGuid reads this same name back.
			get { return string.Format("{0}&ClientTaskServersCallbackGuid={1}", 
				base.AdditionalCallbackUrlParams, 
				m_taskServerComputerGuid ); }
		}

		protected virtual Guid ClientTaskServersCallbackGuid
		{
			// new Guid throws when the parameter is missing or is not a valid GUID, so this value
			// is read only when the control is built without a GUID and IsCallback is set.
			get	{ return new Guid(Page.Request.QueryString["ClientTaskServersCallbackGuid"]); }
		}

		#region controls
		protected Table m_t = new Table();
		protected Literal m_status = new Literal();
		#endregion controls
		#endregion protected members
		

		#region ctor
		public ClientTaskServerSummaryControl( Guid taskServerComputerGuid ) :
			base()
		{
			m_taskServerComputerGuid = taskServerComputerGuid;
			m_bServerGuidSet = true;
		}

		public ClientTaskServerSummaryControl()
		{
		}
		#endregion ctor

		#region overriden functions
		protected override void CreateChildControls()
		{
			// A control made by the parameterless constructor has no GUID until a callback
			// supplies one. Outside a callback the GUID stays Guid.Empty, and OnLoad then shows
			// the totals view.
			if( !m_bServerGuidSet && IsCallback )
			{
				m_taskServerComputerGuid = ClientTaskServersCallbackGuid;
			}
			// The build methods index rows 0 to 4 and cells 0 to 10, so the table must have at
			// least that many.
			m_t = TableHelper.Create( "m_t", 11, 5, this.Controls );
			m_t.CellPadding = m_t.CellSpacing = 0;

			m_status.ID = "m_status";
			// The status literal lives in row 0, cell 1. That is why the per-server view never
			// writes text into that cell and shows status only through m_status.
			m_t.Rows[0].Cells[1].Controls.Add(m_status);
			m_t.EnableViewState = false;
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			EnsureChildControls();

			// Guid.Empty selects the totals across all task servers; any other GUID selects that
			// single server's details.
			if (Guid.Empty == m_taskServerComputerGuid)
				BuildCommonDisplay();
			else
				BuildTaskServerStatusDisplay();
		}

		#region Methods

		/// <summary>
		/// Accepts only versions that start with "8." under ordinal comparison. "8.1" passes, while
		/// "7.5" and "18.0" fail because IndexOf returns -1 and 1. An empty version fails too.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static bool IsCompatibleServerVersion( string version, int build )
		{
			// We intentionally ignore the build number.
			return version.IndexOf("8.", StringComparison.Ordinal) == 0;
		}

		/// <summary>
		/// Builds the common display of the summary grid, which is used when the selected
		/// item is whole computer
		/// </summary>
		protected virtual void BuildCommonDisplay()
		{
			m_status.Text = string.Empty;
			// A null summary is replaced by a new row so the label and value writes below still
			// run.
			TaskDeviceSummaryRow deviceSummary = TaskStatusData.GetTaskDevicesSummary() ?? new TaskDeviceSummaryRow();
			
			// Labels go in cells 0, 3, 6 and 9, each with its value one cell to the right. Row 1
			// fills only the second and third pairs.
			m_t.Rows[0].Cells[0].Text = _rm.GetString("taskServers");
			m_t.Rows[0].Cells[1].Text = deviceSummary.TaskServers.ToString();
			m_t.Rows[0].Cells[3].Text = _rm.GetString("active");
			m_t.Rows[0].Cells[4].Text = deviceSummary.Active.ToString();
			m_t.Rows[1].Cells[3].Text = _rm.GetString("inactive");
			m_t.Rows[1].Cells[4].Text = deviceSummary.Inactive.ToString();
			m_t.Rows[0].Cells[6].Text = _rm.GetString("unassigned");
			m_t.Rows[0].Cells[7].Text = deviceSummary.Unassigned.ToString();
            m_t.Rows[1].Cells[6].Text = _rm.GetString("unmanaged");
            m_t.Rows[1].Cells[7].Text = deviceSummary.Unmanaged.ToString(); 
			m_t.Rows[0].Cells[9].Text = _rm.GetString("totalComputers");
			m_t.Rows[0].Cells[10].Text = deviceSummary.TotalDevices.ToString();
			// Cells 2, 5 and 8 of both rows hold eight non-breaking spaces each and act as spacers
			// between the pairs.
			m_t.Rows[0].Cells[2].Text = m_t.Rows[1].Cells[2].Text = m_t.Rows[0].Cells[5].Text = m_t.Rows[1].Cells[5].Text =
				m_t.Rows[0].Cells[8].Text = m_t.Rows[1].Cells[8].Text = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
		}

		/// <summary>
		/// Sums each count over every row of dt, and an empty table yields zeros. Example: rows of
		/// 2,1,0,1 and 3,0,1,0 (active, inactive, unmanaged, not registered) give 5,1,1,1 and a
		/// total of 8.
		/// </summary>
		[SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05",Justification = "Consult etrack #2996177")]
		protected virtual void GetComputerInformation( DataTable dt, out int nTotal, out int nActive, out int nInactive, out int nUnmanaged, out int nNotRegistered)
		{
			nTotal = nActive = nInactive = nUnmanaged = nNotRegistered = 0;
			
			foreach (DataRow dr in dt.Rows)
			{
				nActive += Convert.ToInt32(dr["ActiveComputers"]);
				nInactive += Convert.ToInt32(dr["InactiveComputers"]);
				nUnmanaged += Convert.ToInt32(dr["UnmanagedComputers"]);
				nNotRegistered += Convert.ToInt32(dr["NotRegisteredComputers"]);
			}

			// Unlike GetTotalComputers, this total also counts not-registered computers.
			nTotal = nActive + nInactive + nUnmanaged + nNotRegistered;
		}

		/// <summary>
		/// Creates the task server status display for the summary grid
		/// </summary>
		[SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "Consult etrack #2996177")]
		protected virtual void BuildTaskServerStatusDisplay()
		{
			// Labels go in cells 0 and 3 of rows 0 to 4, values in cells 1 and 4, and cell 2 is a
			// spacer.
			m_t.Rows[0].Cells[0].Text = _rm.GetString("status");
			m_t.Rows[0].Cells[3].Text = "&nbsp;";

			m_t.Rows[1].Cells[0].Text = _rm.GetString("version");
			m_t.Rows[1].Cells[3].Text = _rm.GetString("lastTaskCheck");

			m_t.Rows[2].Cells[0].Text = _rm.GetString("lastRegistered");
			m_t.Rows[2].Cells[3].Text = _rm.GetString("computers");

			m_t.Rows[3].Cells[0].Text = _rm.GetString("active");
			m_t.Rows[3].Cells[3].Text = _rm.GetString("inactive");

			m_t.Rows[4].Cells[0].Text = _rm.GetString("unmanaged");
			m_t.Rows[4].Cells[3].Text = _rm.GetString("tasksProcessed");

			m_t.Rows[0].Cells[2].Text = m_t.Rows[1].Cells[2].Text = m_t.Rows[2].Cells[2].Text =
				m_t.Rows[3].Cells[2].Text = m_t.Rows[4].Cells[2].Text = 
				"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";


			DataTable dt = TaskInformationAccess.GetTaskServerStatusData( m_taskServerComputerGuid, true );
			DataRow dr = null;

			// With no row, the status shows as not installed with the disabled icon and every
			// value cell is blanked. dr stays null, so the detail section below is skipped.
			if( dt.Rows.Count == 0 )
			{
				// Creates an empty task server row.
				BuildStatusText( ClientTaskServerBaseStatus.Zero );

				m_t.Rows[0].Cells[4].Text = "&nbsp;";
				m_t.Rows[1].Cells[1].Text = "&nbsp;";
				m_t.Rows[1].Cells[4].Text = "&nbsp;";
				m_t.Rows[2].Cells[1].Text = "&nbsp;";
				m_t.Rows[2].Cells[4].Text = "&nbsp;";
				m_t.Rows[3].Cells[1].Text = "&nbsp;";
				m_t.Rows[3].Cells[4].Text = "&nbsp;";
				m_t.Rows[4].Cells[1].Text = "&nbsp;";
				m_t.Rows[4].Cells[4].Text = "&nbsp;";

			}
			else
			{
				dr = dt.Rows[0];
			}

			string buildText = string.Empty;

			// Failure-icon template whose three placeholders take the conflict message, a line
			// break and the upgrade hint.
			string parentString = "<table cellpadding='0' cellspacing='0'><tr><td style='padding-right:5px;'><img src='/Brareza/TaskManagement/images/task-failure.gif'></td><td>{0}{1}{2}</td></tr></table>";

			if (dr != null)
			{
				// Only an IsInstalled value of exactly 1 fills in the details. Any other value
				// shows installation pending and leaves the value cells untouched.
				if (1 == Convert.ToInt32(dr["IsInstalled"]))
				{
					// Build up the status control.
					string version = dr["Version"].ToString();
					// A null Build becomes 0 for the check and the message. Example: Version "7.6"
					// with Build 1234 fails, so the buildConflict text takes the place of the
					// status icon.
					int build = dr.IsNull("Build") ? 0 : Convert.ToInt32(dr["Build"]);

					if (!IsCompatibleServerVersion(version, build))
					{
						m_status.Text = string.Format( parentString, string.Format(Resources.GetString("buildConflict"), Escaping.Escape(version, EscapeFor.Html), build), "<br>",
							Resources.GetString("upgrade"));
					}
					else
					{
						BuildStatusText(dr);
					}

					// Shows the raw Version and Build values, with the unknown resource standing
					// in for a null column.
					buildText = string.Format(_rm.GetString("build", EscapeFor.HtmlAttribute),
						(dr.IsNull("Version")
							? _rm.GetString("unknown", EscapeFor.HtmlAttribute)
							: dr["Version"].ToString()),
						(dr.IsNull("Build")
							? _rm.GetString("unknown", EscapeFor.HtmlAttribute)
							: dr["Build"].ToString()));

					m_t.Rows[0].Cells[4].Text = "&nbsp;";
					// Each value is HTML-escaped because cell Text is written out as markup.
					m_t.Rows[1].Cells[1].Text = Escaping.Escape(buildText, EscapeFor.Html);
					m_t.Rows[1].Cells[4].Text = dr.IsNull("LastTaskCheck") ? "&nbsp;" : Escaping.Escape(dr["LastTaskCheck"].ToString(), EscapeFor.Html);
					m_t.Rows[2].Cells[1].Text = dr.IsNull("LastRegistered") ? "&nbsp;" : Escaping.Escape(dr["LastRegistered"].ToString(), EscapeFor.Html);
					m_t.Rows[2].Cells[4].Text = Escaping.Escape(GetTotalComputers( dr ).ToString(), EscapeFor.Html);
					m_t.Rows[3].Cells[1].Text = Escaping.Escape(dr["ActiveComputers"].ToString(), EscapeFor.Html);
					m_t.Rows[3].Cells[4].Text = Escaping.Escape(dr["InactiveComputers"].ToString(), EscapeFor.Html);
					m_t.Rows[4].Cells[1].Text = Escaping.Escape(dr["UnmanagedComputers"].ToString(), EscapeFor.Html);
					m_t.Rows[4].Cells[4].Text = Escaping.Escape(dr["TaskInstancesProcessed"].ToString(), EscapeFor.Html);
				}
				else
				{
					BuildStatusText( ClientTaskServerBaseStatus.InstallationPending );
				}
			}
		}

		/// <summary>
		/// The icon depends only on the Active bit. The text goes by precedence: Active, then
		/// Installed, then InstallationPending, and otherwise not installed. Registered has no
		/// effect. Example: Installed|Registered without Active gives the disabled icon and the
		/// installed text.
		/// </summary>
		protected void BuildStatusText( ClientTaskServerBaseStatus status )
		{
			string image = @"/Brareza/TaskManagement/images/16x16/server_dis.gif";
			if ( 0 != ( status & ClientTaskServerBaseStatus.Active ) )
			{
				image = @"/Brareza/TaskManagement/images/16x16/server.gif";
			}

			string statusString = _rm.GetString("notinstalled");

			if ( 0 != ( status & ClientTaskServerBaseStatus.Active ) )
			{
				statusString = _rm.GetString("serviceActive");
			}
			else if ( 0 != ( status & ClientTaskServerBaseStatus.Installed ) )
			{
				statusString = _rm.GetString("installed");
			}
			else if ( 0 != ( status & ClientTaskServerBaseStatus.InstallationPending ) )
			{
				statusString = _rm.GetString("installationPending");
			}


			// Overwrites whatever m_status held before this call.
			m_status.Text = string.Format(
				@"<table><tr><td><img src=""{0}"" /></td><td>{1}</td></tr></table>", 
				image, statusString );
		}

		/// <summary>
		/// Returns the total number of computers that this task server is
		/// serving (active, inactive and unmanaged)
		/// </summary>
		/// <param name="dr"></param>
		/// <returns></returns>
		protected virtual int GetTotalComputers( DataRow dr )
		{
			// Example: 4 active, 1 inactive and 2 unmanaged give 7; not-registered computers are
			// left out.
			int totalComputers = 0;

			totalComputers += Convert.ToInt32( dr["ActiveComputers"] );
			totalComputers += Convert.ToInt32( dr["InactiveComputers"] );
			totalComputers += Convert.ToInt32( dr["UnmanagedComputers"] );

			return totalComputers;
		}

		protected virtual void BuildStatusText( DataRow dr )
		{
			// Any nonzero IsInstalled adds Installed, a non-null ClientTaskServerGuid adds
			// Registered, and a non-null nonzero IsActive adds Active. The result is then passed
			// to the flag overload.
			ClientTaskServerBaseStatus status = ClientTaskServerBaseStatus.Zero;

			if (Convert.ToInt32(dr["IsInstalled"]) != 0)
			{
				status |= ClientTaskServerBaseStatus.Installed;
			}

			if (!dr.IsNull("ClientTaskServerGuid"))
			{
				status |= ClientTaskServerBaseStatus.Registered;
			}

			if (!dr.IsNull("IsActive") && (Convert.ToInt32(dr["IsActive"])) != 0)
			{
				status |= ClientTaskServerBaseStatus.Active;
			}

			BuildStatusText( status );
		}

		/// <summary>
		/// BaseCallbackControl.Render wraps the table in the refresh script and a div on a full
		/// page, or in a GUID-named tag during a callback.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);
		}
		#endregion

		#endregion overriden functions

		#region private vars
		/// <summary>
		/// Per-type resource manager that supplies the labels and status texts, shared by all
		/// instances.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskServerSummaryControl)); 
		#endregion private vars

	}
}
