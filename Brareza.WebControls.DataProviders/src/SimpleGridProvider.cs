/*
 * Grid provider that serves one caller-assigned DataSet. Both GetGridData overloads ignore any id
 * and return that same object.
 */
using System.Data;
using System.Xml;

namespace Brareza.WebControls.DataProviders {
    public class SimpleGridProvider : IGridProvider {

        #region IGridProvider Members

        /// <summary>
        /// A new SimpleMenuProvider is created on every read.
        /// </summary>
        public IMenuProvider ContextMenuDataProvider {
            get { return new SimpleMenuProvider(); }
        }

        /// <summary>
        /// Always reads as an empty string. Values assigned to it are discarded.
        /// </summary>
        public string SelectedId {
            get { return string.Empty; }
            set { }
        }

        
        /// <summary>
        /// Public field, so SimpleSelectorProvider can swap in its own DataSet. GetGridData returns
        /// whatever object is stored here.
        /// </summary>
        public DataSet DataSet = new DataSet();

        public XmlDocument FilterXml {
            get {
                throw new System.Exception("The method or operation is not implemented.");
            }
            set {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public bool IsGridDataComplete {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }

        public DataSet GetGridData() {
            return DataSet;
        }

        public DataSet GetGridData(string id) {
            return DataSet;
        }

        #endregion
    }
}
