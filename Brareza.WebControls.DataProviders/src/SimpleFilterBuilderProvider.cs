/*
 * Filter-builder provider that creates a new selector or open-save provider on every property
 * read. The resource selector is given SubSelectorGridDataSet, so its grids show that data. The
 * search-select provider is one instance kept for the object's lifetime.
 */
using System.Data;

namespace Brareza.WebControls.DataProviders {
    public class SimpleFilterBuilderProvider : IFilterBuilderProvider {

        #region IFilterBuilderProvider Members

        public ISelectorProvider ResourceSelectorProvider {
            get {
                // Each get returns a new selector, but all of them hold the same DataSet
                // reference. Rows added to SubSelectorGridDataSet later are therefore seen through
                // every selector.
                SimpleSelectorProvider simpleSelector = new SimpleSelectorProvider();
                simpleSelector.GridDataSet = this.SubSelectorGridDataSet;
                return simpleSelector;
            }
        }

        public ISearchSelectProvider SearchSelectProvider {
            get { return this.searchSelectProvider; }
        }

        public IOpenSaveProvider OpenSaveProvider {
            get { return new SimpleOpenSaveProvider(); }
        }

        #endregion
        public SimpleSearchSelectProvider searchSelectProvider = new SimpleSearchSelectProvider();

        public DataSet SubSelectorGridDataSet = new DataSet();
    }
}
