/*
 * Selector provider that creates a new grid provider on each read and gives it GridDataSet. The
 * tree and open-save providers it returns are new, empty instances.
 */
using System.Data;
namespace Brareza.WebControls.DataProviders {
    public class SimpleSelectorProvider : ISelectorProvider {
        #region SimpleSelectorProvider Members
        public DataSet GridDataSet = new DataSet();

        public IGridProvider GridDataProvider {
            get {
                SimpleGridProvider sgp = new SimpleGridProvider();
                // Shares the DataSet reference rather than copying it, so the grid sees later
                // changes to GridDataSet.
                sgp.DataSet = this.GridDataSet;
                return sgp;
            }
        }

        public ITreeViewProvider TreeDataProvider {
            get { return new SimpleTreeViewProvider(); }
        }

        public IOpenSaveProvider OpenSaveDataProvider {
            get { return new SimpleOpenSaveProvider(); }
        }
        #endregion

        #region ISelectorProvider Members

        public IFilterBuilderProvider FilterBuilderProvider {
            get {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        #endregion
    }
}
