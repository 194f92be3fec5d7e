/*
 * Builds a draggable virtual window that holds a search-select list and a quick-run button, and
 * hooks both to client-side functions named from this control's ClientID. Child controls are built
 * on demand through EnsureChildControls. Load then supplies a data provider and a default header.
 * PreRender wires the button and list events and registers one script block, formatted with the
 * control, window and list ids and the client callback. Render writes only the children, so the
 * control adds no wrapping element of its own.
 */
using System;
using System.CodeDom;
using System.Web.UI;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.XmlCallback;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.WebControls;
using Brareza.WebControls.DataProviders;

namespace Brareza.TaskManagement.UI.VirtualWindows
{
	public class QuickRunNowDialog : WebControl, INamingContainer
	{
		protected VirtualWindowControl m_window = new VirtualWindowControl();
		protected SearchSelectControl m_selectControl = new SearchSelectControl();
		protected Panel m_spacing = new Panel();

		protected HtmlInputButton m_quickRun = new HtmlInputButton();
		protected string m_clientSideQuickRunNow = string.Empty;
		protected ISearchSelectProvider m_dataProvider;

		#region Properties

		public virtual string HeaderText
		{
			get
			{
				// EnsureChildControls makes sure m_window exists before its header is read or set,
				// so a header assigned early is kept and the Load default is skipped.
				EnsureChildControls();
				return m_window.HeaderText;
			}
			set
			{
				EnsureChildControls();
				m_window.HeaderText = value;
			}
		}

		public string ShowQuickRunNowFunction
		{
			get
			{
				// ClientID depends on where the control sits in the page, so the name only has
				// meaning once the control has been added; for example, a ClientID of ctl00_qr
				// gives ctl00_qrShow.
				if (Page == null)
				{
					throw new Exception("This control must be added to the page before being accessed");
				}
				return ClientID + "Show";
			}
		}

		public string ClientSideOnQuickRunNow
		{
			get { return m_clientSideQuickRunNow; }
			set { m_clientSideQuickRunNow = value; }
		}

		public virtual ISearchSelectProvider DataProvider
		{
			get { return m_dataProvider; }
			set { m_dataProvider = value; }
		}

		#endregion

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Load += QuickRunNowDialog_Load;
			PreRender += QuickRunNowDialog_PreRender;
		}

		protected override void CreateChildControls()
		{
			m_window.ID = "m_window";
			Controls.Add(m_window);
			m_window.AllowDragging = true;
			m_window.AllowResizing = false;
			m_window.EnableTitlebar = true;
			m_window.DisableBackground = false;
			m_window.EnableCloseOnEscape = true;
			m_quickRun.Value = Resources.GetString("quickRunButton");

			m_spacing.ID = "m_spacing";
			m_window.Controls.Add(m_spacing);
			m_spacing.CssClass = "BrarezaTMQuickRunDiv";
			// The select control and the button go into cells 0 and 1 of row 0, which puts them
			// side by side.
			Table m_layout = Brareza.DotNetLib.UI.Web.TableHelper.Create("layout", 2, 1, m_spacing.Controls);

			m_selectControl.ID = "m_selectControl";
			m_layout.Rows[0].Cells[0].Controls.Add(m_selectControl);

			m_quickRun.ID = "m_quickRunNow";
			m_quickRun.Attributes.Add("class", "BrarezaTMButton");
			m_layout.Rows[0].Cells[1].Controls.Add(m_quickRun);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			RenderChildren(writer);
		}

		void QuickRunNowDialog_Load(object sender, EventArgs e)
		{
			EnsureChildControls();
			// A provider set before Load is kept; otherwise the filtered task-device provider is
			// used.
			if (DataProvider == null)
				DataProvider = new FilteredTaskDeviceSearchSelectProviderEx();
			m_selectControl.DataProvider = DataProvider;
			m_selectControl.EnableDelayedListPopulation = true;
			if (m_window.HeaderText.Length == 0)
			{
				m_window.HeaderText = Resources.GetString("quickRunNow");
			}
		}

		void QuickRunNowDialog_PreRender(object sender, EventArgs e)
		{
			m_quickRun.Attributes.Add("onclick", ClientID + "OnQuickRun()");
			// Selection changes and autocomplete both call the same client function, named
			// ClientID plus OnChange.
			m_selectControl.ClientSideOnSelectionChange = m_selectControl.ClientSideOnAutoComplete = ClientID + "OnChange";

			Page.ClientScript.RegisterClientScriptBlock(GetType(), "QuickRunNow", string.Format(Resources.GetString("QuickRunNow_nonlocalized"), ClientID, m_window.ClientID, m_clientSideQuickRunNow, m_selectControl.ClientID));
		}
	}
}
