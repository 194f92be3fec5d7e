/*
 * Open/save provider with fixed answers. It lists the items passed in or added to Items.
 * SaveObject returns the same constant id whatever document it gets. OpenObject builds a new
 * document with one target element named "Test Item" for any id.
 */
using System.Collections.Generic;
using System.Xml;


using Brareza.WebControls;

namespace Brareza.WebControls.DataProviders {
    public class SimpleOpenSaveProvider : IOpenSaveProvider {
        public IList<IOpenSaveItem> Items = new List<IOpenSaveItem>();

        #region "Constructors"

        public SimpleOpenSaveProvider() {
        }

        public SimpleOpenSaveProvider(IList<IOpenSaveItem> items) {
            // Stores the caller's list reference, so the caller's later changes show up in
            // GetExistingObjects.
            this.Items = items;
        }
        #endregion

        #region IOpenSaveProvider Members


        public IList<IOpenSaveItem> GetExistingObjects() {
            return this.Items;
        }

        public string SaveObject(XmlDocument dataDocument) {
            return "DEC73374-0F79-4e41-9421-A594699EBE49";
        }

        public XmlDocument OpenObject(string id) {
            // Returns a new document on every call, with <target name="Test Item"/> as its root.
            XmlDocument doc = new XmlDocument();
            XmlElement el = doc.CreateElement("target");
            el.SetAttribute("name", "Test Item");
            doc.AppendChild(el);
            return doc;
        }
        #endregion
    }
}
