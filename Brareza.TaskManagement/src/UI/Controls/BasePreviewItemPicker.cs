using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.UI.XmlCallback;

namespace Brareza.TaskManagement.UI.Controls
{
    // Shows the name of the selected item and a button that opens the preview item picker dialog (PreviewItemPicker.aspx) on the root folders, listing items of BaseClassFilter; the item picked there becomes SelectedItemGuid.
    public class BasePreviewItemPicker : WebControl, INamingContainer
    {
        private readonly List<TreeAndItemPair> m_rootFolders = new List<TreeAndItemPair>();
        private readonly Label m_name = new Label();
        private readonly DialogSender m_sender = new DialogSender();

        public event EventHandler OnSelectedItemChanged;

        public BasePreviewItemPicker() : base(HtmlTextWriterTag.Span)
        {
        }

        public List<TreeAndItemPair> RootFolders
        {
            get { return m_rootFolders; }
        }

        public Guid BaseClassFilter { get; set; }

        public Guid TitleStringGuid { get; set; }

        public Guid SelectedItemGuid
        {
            get { object value = ViewState["SelectedItemGuid"]; return value == null ? Guid.Empty : (Guid)value; }
            set { ViewState["SelectedItemGuid"] = value; }
        }

        protected override void CreateChildControls()
        {
            m_name.ID = "m_name";
            m_sender.ID = "m_sender";
            m_sender.DialogWidth = 800;
            m_sender.DialogHeight = 580;
            m_sender.PostBack += OnDialogPostBack;
            Controls.Add(m_name);
            Controls.Add(m_sender);
        }

        private void OnDialogPostBack(object sender, EventArgs e)
        {
            List<Guid> picked = GuidOps.SplitAsList(m_sender.DialogReturnValue, true, ',');
            if (picked.Count == 0 || picked[0] == SelectedItemGuid)
                return;
            SelectedItemGuid = picked[0];
            if (OnSelectedItemChanged != null)
                OnSelectedItemChanged(this, EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            EnsureChildControls();
            m_name.Text = HttpUtility.HtmlEncode(SelectedItemGuid == Guid.Empty ? string.Empty : Item.GetName(SelectedItemGuid));
            string url = string.Format("/Brareza/TaskManagement/PreviewItemPicker.aspx?rootItemGuids={0}&rootTreeGuids={1}&baseClassFilter={2}&titleStringGuid={3}&itemGuid={4}",
                string.Join(",", m_rootFolders.Select(pair => pair.ItemGuid.ToString()).ToArray()),
                string.Join(",", m_rootFolders.Select(pair => pair.TreeGuid.ToString()).ToArray()),
                BaseClassFilter, TitleStringGuid, SelectedItemGuid);
            RenderChildren(writer);
            writer.Write("&nbsp;<input type=\"button\" value=\"...\" onclick=\"{0}('{1}')\"{2}/>",
                m_sender.ClientSideSendFunction, HttpUtility.JavaScriptStringEncode(url), Enabled ? string.Empty : " disabled=\"disabled\"");
        }
    }
}
