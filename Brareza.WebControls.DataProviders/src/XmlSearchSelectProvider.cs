/*
 * Search-select provider over an XML document of item elements that carry text and value
 * attributes. GetMatches scans every item under the document's first child and matches text by
 * prefix or substring, ignoring case. It stops once the count reaches maxResults, unless that is
 * -1. GetMatchByValue scans only the direct children of a root named "items". inputXml must be set
 * through the constructor or the public field first.
 */
using System.Collections.Generic;
using System.Xml;

namespace Brareza.WebControls.DataProviders {
    public class XmlSearchSelectProvider : ISearchSelectProvider {
        public bool EnableMidStringMatching = false;
        private string type;

        public XmlSearchSelectProvider() {
        }

        public XmlSearchSelectProvider(XmlDocument inputXml) {
            this.inputXml = inputXml;
        }

        #region ISearchSelectProvider Members

        public string Type {
            get { return type; }
            set { type = value; }
        }

        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type) {

            IList<ISearchSelectItem> items = new List<ISearchSelectItem>();

            // GetElementsByTagName finds item elements at any depth below the first child, in
            // document order.
            XmlNodeList itemList = ((XmlElement)inputXml.FirstChild).GetElementsByTagName("item");
            foreach (XmlElement item in itemList) {

                // EnableMidStringMatching chooses substring matching; otherwise the text must
                // start with searchString. Every scanned item needs a text attribute, and every
                // matching one needs a value attribute.
                if ((EnableMidStringMatching &&
                    item.Attributes["text"].Value.IndexOf(
                        searchString,
                        System.StringComparison.CurrentCultureIgnoreCase) > -1) ||
                    (!EnableMidStringMatching &&
                    item.Attributes["text"].Value.IndexOf(
                        searchString,
                        System.StringComparison.CurrentCultureIgnoreCase) == 0)) {
                    SearchSelectItem itm = new SearchSelectItem();
                    itm.Text = item.Attributes["text"].Value;
                    itm.Value = item.Attributes["value"].Value;
                    items.Add(itm);

                    // With "3", the method returns right after the third match. With "-1" there is
                    // no cap. With "0", the first match is added and the count of 1 already meets
                    // 0, so one item comes back. maxResults is parsed only after a match, so a
                    // non-numeric value throws FormatException only when something matches.
                    if (items.Count >= int.Parse(maxResults) && int.Parse(maxResults) != -1)
                        return items;
                }
            }
            return items;
        }

        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value) {
            SearchSelectItem item = new SearchSelectItem();

            // The path is relative to the document node, so the root element must be named items.
            XmlElement itemList = (XmlElement)inputXml.SelectSingleNode("items");
            foreach (XmlElement xitem in itemList.ChildNodes) {
                // Uses ordinal string equality. When no child matches, the empty item created
                // above is returned rather than null.
                if (xitem.Attributes["value"].Value == value) {
                    item.Text = xitem.Attributes["text"].Value;
                    item.Value = xitem.Attributes["value"].Value;
                    return item;
                }
            }

            return item;
        }
        #endregion
        public XmlDocument inputXml;
    }
}
