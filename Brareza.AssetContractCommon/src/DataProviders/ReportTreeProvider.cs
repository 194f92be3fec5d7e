/*
 * Builds the report tree from XML node descriptions, recursing through child elements. It keeps
 * only items that load as presentation folders or report management items, or subclasses of
 * either. Folders left with no kept children are pruned, while report items stay even as leaves.
 * Any exception while handling an element discards that element and everything beneath it.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.DataProviders;

namespace Brareza.AssetContractCommon.DataProviders
{
    [Guid("da897cb0-5a3a-4fef-b6fa-cd160c36f274")]
    public class ReportTreeProvider : NSTreeViewProvider
    {

        public ReportTreeProvider()
        {
            TreeGuid = new Guid("8913A0C3-6408-41FD-9367-E179B8EAF8E3");
        }
        #region Protected Methods
        protected override void AddNode(XmlElement child, ITreeViewNode node)
        {
            try
            {
                Guid itemGuid = new Guid(child.Attributes["guid"].Value);
                IItem item = Item.GetItem(itemGuid);
                // Items of any other type are skipped together with their whole subtree, since the
                // recursion below is never reached.
                if ((item.GetType() != typeof(PresentationFolder)) && (!item.GetType().IsSubclassOf(typeof(PresentationFolder))) && (item.GetType() != typeof(Brareza.Reporting.ReportManagementItem)) && (!item.GetType().IsSubclassOf(typeof(Brareza.Reporting.ReportManagementItem))))
                {
                    return;
                }
                
                TreeViewNodeClass temp = new TreeViewNodeClass();
                if (child.Attributes["expanded"] != null)
                {
                    temp.Expanded = bool.Parse(child.Attributes["expanded"].Value);
                }
                temp.Id = child.Attributes["guid"].Value;
                temp.ImageUrl = child.Attributes["img"].Value;
                temp.Text = Escaping.Escape(child.Attributes["name"].Value, EscapeMode);
                // Children are built before the emptiness check below, so that check sees only
                // kept children. A folder holding only empty folders is therefore pruned too.
                foreach (XmlElement c in child.ChildNodes)
                {
                    AddNode(c, temp as ITreeViewNode);
                }
                if (temp.ChildNodes.Count == 0)
                {
                    if ((item.GetType() == typeof(PresentationFolder)) || (item.GetType().IsSubclassOf(typeof(PresentationFolder))))
                    {
                        return;
                    }
                }
                node.ChildNodes.Add(temp);
            }
            catch { }
        }
        #endregion
    }
}
