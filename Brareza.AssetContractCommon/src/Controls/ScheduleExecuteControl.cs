using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.ItemTaskManagement;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// A button that starts a run of the item task ItemGuid at once.
	/// </summary>
	public class ScheduleExecuteControl : WebControl, INamingContainer
	{
		private readonly Button m_runNow = new Button();

		public Guid ItemGuid
		{
			get { return ViewState["ItemGuid"] == null ? Guid.Empty : (Guid)ViewState["ItemGuid"]; }
			set { ViewState["ItemGuid"] = value; }
		}

		public string Text
		{
			get { return m_runNow.Text; }
			set { m_runNow.Text = value; }
		}

		protected override void CreateChildControls()
		{
			m_runNow.ID = "RunNow";
			m_runNow.Click += delegate { ItemTaskManager.Start(ItemGuid); };
			Controls.Add(m_runNow);
		}
	}
}
