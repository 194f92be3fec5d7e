/*
 * Records that a product depends on another product, identified by install GUID, together with a
 * group id, a run configuration and an install-order flag. Cloning into another ProductListing can
 * also clone the target product when the global CloneSettings ask for new products. The copy then
 * points at the new product's GUID.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class Dependency:ProductReference<Dependency>
    {
        public Dependency(Guid productInstallGuid, ProductListing pl) : base(pl)
        {
            ProductInstallGuid = productInstallGuid;
        }

        public override string ToString()
        {
           return "(Depends on product: " + ProductName + " " + Version + " {"+ProductInstallGuid+"} DependencyGroup: " + GroupId+")";
        }

        protected override Dependency CloneImpl(ProductListing pl)
        {
            Version dummy;
            Guid productGuid = ProductInstallGuid;

            // The target product is cloned only when CloneSettings.Instance exists,
            // CreateNewProducts is set and ShouldClone accepts this product. Otherwise the copy
            // keeps the original GUID. The Version returned through the out parameter is
            // discarded.
            if(CloneSettings.Instance != null && CloneSettings.Instance.CreateNewProducts && CloneSettings.Instance.ShouldClone(this.Product, out dummy))
            {
                if (OverrideCloneVersion!=null)
                {
                    // The override version is set on the target product in the source listing
                    // before that product is cloned, so its clone can use it.
                    PL.Products[ProductInstallGuid].OverrideCloneVersion = OverrideCloneVersion;
                }

                productGuid = PL.Products[ProductInstallGuid].Clone(pl).ProductInstallGuid;
            }

            // The private fields are copied one by one. OverrideCloneVersion is not carried over
            // to the copy.
            return new Dependency(productGuid, pl)
                {
                    _groupId = _groupId,
                    _dependencyType = _dependencyType,
                    _installAfterDependent = _installAfterDependent,
                    _runConfiguration = _runConfiguration
                };
        }

        public Version OverrideCloneVersion { private get; set; }

        [Obsolete("Will be deleted because value is never set")]
        public DependencyType DependencyType
        {
            get { return _dependencyType; }
            set { _dependencyType = value; }
        }

        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public ProductConfigMode RunConfiguration
        {
            get { return _runConfiguration; }
            set { _runConfiguration = value; }
        }

        public bool InstallAfterDependent
        {
            get { return _installAfterDependent; }
            set { _installAfterDependent = value; }
        }

        private int _groupId;
        private bool _installAfterDependent;
        /// <summary>
        /// When never set, the type is Explicit and the run configuration is OnInstall.
        /// </summary>
        private DependencyType _dependencyType = DependencyType.Explicit;
        private ProductConfigMode _runConfiguration = ProductConfigMode.OnInstall;
    }
}
