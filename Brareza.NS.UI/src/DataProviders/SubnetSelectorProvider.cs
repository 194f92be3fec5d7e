using System;
using System.Data;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

using Brareza.Common.Collections.Generic;

using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.WebControls;
using Brareza.NS.Configuration;
using Brareza.NS.Security;
using Brareza.NS.Scoping;
using Brareza.Resource.StandardResources;
using Brareza.Resource;
using Resource = Brareza.NS.ResourceManagement.Resource;
namespace Brareza.NS.UI.DataProviders
{
    public class SubnetSelectorProvider : ResourceSelectorProviderBase
    {
        /// <summary>
        /// DataProvider for SubnetSelector.
        /// </summary>
        /// <param name="currentGroup"></param>
        public override DataTable GetGridData(Guid currentGroup)
        {
            DataTable finalTable = new DataTable("subnetTable");
            finalTable.Columns.Add("ItemGuid", typeof(Guid));
            finalTable.Columns.Add("Name", typeof(string));

            IList<SubnetResource> retrivedItems = Brareza.NS.StandardItems.SiteServer.UserData.GetAllSubnets(true);

            // Create the set of candidate guids
            Set<Guid> CandidateList = new Set<Guid>();

            // A group other than the resource views folder limits the list to the group's
            // inherited members; otherwise all subnets passing scope filtering are used.
            if (currentGroup != Guid.Empty && currentGroup != ScopeHelper.ResourceViewsFolderGuid)
            {
                
                //grab the group items, which will return in a less specific class type so we need to requery after
                System.Collections.Generic.IReadOnlyList<DelayLoadIItem<SubnetResource>> groupItems = ScopeHelper.GetDelayLoadInheritedMembership<SubnetResource>(currentGroup);
                if (groupItems != null && groupItems.Count > 0)
                {
                    //put the items in a more useful list
                    foreach (DelayLoadIItem<SubnetResource> anItem in groupItems)
                    {
                        CandidateList.Add(anItem.Guid);
                    }

                }
            }
            else
            {

                // no group filtering implied, so let's use a straight reference here so
                // if the filtering method gets changed upstream, we'll get the fix too.
                List<Guid> AllResourceGuids = new List<Guid>();

                //create a guid list so we can filter all the resources
                foreach (SubnetResource subnetItem in retrivedItems)
                {
                    AllResourceGuids.Add(subnetItem.Guid);
                }

                // we could rerun all the items again, but this might be a tad faster.
                IResourceList fullResources = ScopeHelper.FilterResources(AllResourceGuids);

                if (fullResources != null && fullResources.Count > 0)
                {
                    CandidateList.AddRange(fullResources.Keys);
                }
            }

            DataRow row;

            // Rows keep the order of the full subnet list; the candidate set only filters them.
            foreach (SubnetResource subnetItem in retrivedItems)
            {
                if (CandidateList.Contains(subnetItem.Guid))
                {
                    row = finalTable.NewRow();
                    row[0] = subnetItem.Guid;
                    row[1] = subnetItem.Name;
                    finalTable.Rows.Add(row);
                }
            }

            return finalTable;
        }

        /// <summary>
        /// OpenSaveDataProvider for SubnetSelector.
        /// </summary>
        public override IOpenSaveProvider OpenSaveDataProvider
        {
            get
            {
                return (IOpenSaveProvider)(new SubnetSelectorOpenSaveProvider());
            }
        }


    /// <summary>
    /// Open/save provider for the saved selections of the Subnet Selector.
    /// </summary>
    public class SubnetSelectorOpenSaveProvider : IOpenSaveProvider
    {
        /// <summary>
        /// Gets a list of existing OpenSaveItems for the Subnet Selector control.
        /// </summary>
        /// <returns></returns>
        public IList<IOpenSaveItem> GetExistingObjects()
        {
            IList<DelayLoadIItem<SubnetOpenSaveItem>> items = DelayLoadItemHelper.GetDelayLoadItemsByClass<SubnetOpenSaveItem>(typeof(SubnetOpenSaveItem).GUID);
            IList<IOpenSaveItem> results = new List<IOpenSaveItem>();
            foreach (DelayLoadIItem<SubnetOpenSaveItem> item in items)
            {
                results.Add(new OpenSaveItemClass(item.Name, item.Guid.ToString()));
            }
            return results;
        }

        /// <summary>
        /// Gets a Subnet Selector OpenSaveItem by ID from the datastore.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public XmlDocument OpenObject(string id)
        {
            XmlDocument doc = new XmlDocument();
            if (string.IsNullOrEmpty(id))
                return doc;

            BaseOpenSaveItem item = Item.GetItem<BaseOpenSaveItem>(new Guid(id));
            if (item == null)
                return doc;

            // The name is escaped for an attribute because it is placed into raw XML text before
            // parsing.
            doc.LoadXml(string.Format("<items name=\"{0}\"></items>", Escaping.Escape(item.Name, EscapeFor.HtmlAttribute)));
            foreach (KeyValuePair<string, string> pair in item.Items)
            {
                XmlElement node = doc.CreateElement("item");
                XmlAttribute text = doc.CreateAttribute("text");
                XmlAttribute value = doc.CreateAttribute("value");
                // Saved pairs hold the value as key and the text as value, matching how SaveObject
                // stores them.
                text.Value = pair.Value;
                value.Value = pair.Key;
                node.Attributes.Append(text);
                node.Attributes.Append(value);
                doc.DocumentElement.AppendChild(node);
            }
            return doc;
        }

        /// <summary>
        /// Saves a Subnet Selector OpenSaveItem to the datastore.
        /// </summary>
        /// <param name="dataDocument"></param>
        /// <returns></returns>
        public string SaveObject(XmlDocument dataDocument)
        {
            if (dataDocument == null)
                throw new ArgumentNullException("dataDocument");

            if (dataDocument.DocumentElement.Name != "items")
                throw new InvalidOperationException("The specified dataDocument is not compatible with this data provider");

            // The root "value" attribute is "new" (any case) to create an item or a guid to load
            // one; without it, or for a guid with no item, a new item is created.
            XmlAttribute idAtt = dataDocument.DocumentElement.Attributes["value"];
            BaseOpenSaveItem item = null;
            bool isnew = false;
            if (idAtt != null)
            {
                if (idAtt.Value.ToLower() == "new")
                {
                    item = Item.CreateInstance<SubnetOpenSaveItem>();
                    isnew = true;
                }
                else
                {
                    Guid itemID = new Guid(idAtt.Value);
                    item = Item.GetItem<SubnetOpenSaveItem>(itemID, ItemLoadFlags.Writeable);
                    isnew = false;
                }
            }
            if (item == null)
            {
                item = Item.CreateInstance<SubnetOpenSaveItem>();
                isnew = true;
            }
            XmlAttribute nameAtt = dataDocument.DocumentElement.Attributes["name"];
            if (nameAtt != null && item != null)
            {
                item.Name = nameAtt.Value;
            }
            // Existing entries are replaced, not merged, by the posted item list.
            item.Items.Clear();
            XmlNodeList nodes = dataDocument.DocumentElement.SelectNodes("item");
            foreach (XmlNode node in nodes)
            {
                XmlAttribute textAtt = node.Attributes["text"];
                XmlAttribute valueAtt = node.Attributes["value"];
                // Missing text or value attributes are stored as empty strings.
                item.Items.Add(new KeyValuePair<string, string>(valueAtt == null ? string.Empty : valueAtt.Value, textAtt == null ? string.Empty : textAtt.Value));
            }
            // New items are created under the core product guid; existing ones are saved in place.
            if (isnew)
                item.Create(Configuration.Core.ProductGuid);
            else
                item.Save();

            return item.Guid.ToString();
            }
        }
    }
}
