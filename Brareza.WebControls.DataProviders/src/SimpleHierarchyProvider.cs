/*
 * Holds one boolean, set at construction and readable or writable through IsHierarchyManaged,
 * which is backed by the field readOnly.
 */
namespace Brareza.WebControls.DataProviders {
    public class SimpleHierarchyProvider : IHierarchyProvider {
        private bool readOnly = false;

        public SimpleHierarchyProvider(bool state) {
            this.IsHierarchyManaged = state;
        }

        #region IHierarchyProvider Members

        public bool IsHierarchyManaged {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        #endregion
    }
}
