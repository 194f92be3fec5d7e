/*
 * Turns a path through an item tree into breadcrumbs. From a starting node, GetList walks up
 * through parent nodes until it reaches an element named "items". It reverses that path into
 * root-first order and makes one BreadCrumbItemControl per node. The parameterless-id overload
 * starts from the deepest node along the first-child chain; the other starts from the item with
 * the given ID. The context menu comes from XmlBreadCrumbMenuProvider over the same document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Brareza.WebControls;

namespace Brareza.WebControls.DataProviders {
    public class XmlBreadCrumbProvider : IBreadCrumbProvider {
        public XmlDocument InputXml;

        /// <summary>
        /// Defaults to White and is exposed through BackgroundColor.
        /// </summary>
        public BreadCrumbControlColors Color = BreadCrumbControlColors.White;

        #region IBreadCrumbDataProvider Members

        #region Constructors

        public XmlBreadCrumbProvider() {


        }

        public XmlBreadCrumbProvider(XmlDocument xmlDoc) {
            this.InputXml = xmlDoc;
        }
        #endregion


        public IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount) {
            // Follows first children down from the document's first child. With items > item A >
            // item B and B having no children, the walk stops at B, so the trail ends at B.
            XmlNode theNode = InputXml.FirstChild;
            while (theNode.FirstChild != null) {

                theNode = theNode.FirstChild;
            }

            return GetList(theNode, maxEntryCount);
        }

        public IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount) {

            // SelectSingleNode returns null when no item has that ID, and GetList then throws.
            XmlNode requestedNode = InputXml.SelectSingleNode("//item[@ID=\"" + sectionEntryId + "\"]");

            return GetList(requestedNode, maxEntryCount);
        }

        public IMenuProvider ContextMenuDataProvider {
            get {
                // Each read creates a new menu provider over the same document.
                return new XmlBreadCrumbMenuProvider(InputXml);
            }
        }

        #endregion

        #region "Private Helper Methods"

        /// <summary>
        /// For example, take items &gt; item(ID=1, Text=Home) &gt; item(ID=2, Text=Docs). Starting
        /// at 2, the walk collects [2, 1], and the reverse gives Home, Docs. An ancestor named
        /// "items" must exist, or the walk reaches the document, whose ParentNode is null, and
        /// throws NullReferenceException.
        /// </summary>
        private IList<IBreadCrumbNode> GetList(XmlNode node, int maxEntries) {
            IList<IBreadCrumbNode> nodeList = new List<IBreadCrumbNode>();

            if (node != null) {
                ArrayList aNodeList = new System.Collections.ArrayList();
                while (node.Name != "items") {
                    aNodeList.Add(node);
                    node = node.ParentNode;
                }
                aNodeList.Reverse();

                foreach (XmlNode aNode in aNodeList) {
                    BreadCrumbItemControl aCrumb = new BreadCrumbItemControl();
                    // Every node on the path needs Text and ID attributes.
                    aCrumb.Text = aNode.Attributes["Text"].Value;
                    aCrumb.Value = aNode.Attributes["ID"].Value;
                    // Attribute names are matched case-sensitively, so only clientSideOnClick with
                    // this exact spelling is read.
                    if (aNode.Attributes["clientSideOnClick"] != null) {
                        aCrumb.ClientSideOnClick = aNode.Attributes["clientSideOnClick"].Value;
                    }
                    // Looks the node up again by ID across the whole document, so with duplicate
                    // IDs the first match decides. HasChildNodes counts any child node, not only
                    // item elements.
                    if (InputXml.SelectSingleNode("//item[@ID=\"" + aNode.Attributes["ID"].Value + "\"]").HasChildNodes) {
                        aCrumb.HasChildren = true;
                    }
                    if (aNode.Attributes["TargetUrl"] != null) {
                        aCrumb.TargetUrl = aNode.Attributes["TargetUrl"].Value;
                    }

                    nodeList.Add(aCrumb);
                }
            }
            else {
                throw new Exception("requested id is not found in any Xml element.");
            }
            return nodeList;
        }
        #endregion

        #region IBreadCrumbDataProvider Members


        public BreadCrumbControlColors BackgroundColor {
            get {
                return this.Color;
            }
        }

        #endregion
    }
}
