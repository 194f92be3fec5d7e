/*
 * Base for a product's reference to a package or a sub-product. It keeps the name, version and
 * guid, and subclasses set ComponentKey so GetEntity can find the entity in the listing. Only
 * Product-type components carry their own install option; Package-type ones always report
 * InstallRequired and ignore any set. Clone(pl) asks the subclass for a new instance bound to pl,
 * then copies the install option onto it.
 */
using System;
using System.Globalization;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public abstract class ProductComponent<T, TE> : PLEntity<ProductComponent<T, TE>>, IProductComponent<T, TE>, IProductComponentBase, ICloneable
    {
        private readonly ProductComponentType _type;
        public  string DefinitionName { get; private set; }
        public  int VersionMajor { get; private set; }
        public  int VersionMinor { get; private set; }
        public  int VersionBuild { get;  private set; }
        public  Guid ComponentGuid { get;  private set; }
        public  T ComponentKey { get; protected set; }
        private ProductComponentInstallOption _installOption = ProductComponentInstallOption.InstallRequired;

        protected ProductComponent(string definitionName, int versionMajor, int versionMinor, int versionBuild, Guid componentGuid, ProductComponentType type, ProductListing pl) : base(pl)
        {
            _type = type;
            DefinitionName = definitionName;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            VersionBuild = versionBuild;
            ComponentGuid = componentGuid;
        }

        public ProductComponentInstallOption InstallOption
        {
            get
            {
                // Packages always report InstallRequired, whatever the stored field holds.
                return _type == ProductComponentType.Package ? ProductComponentInstallOption.InstallRequired : _installOption;
            }
            set
            {
                // A set is ignored for Package-type components.
                if (_type == ProductComponentType.Product)
                    _installOption = value;
            }
        }

        public ProductComponentType Type { get { return _type; } }

        public string Version
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}", VersionMajor, VersionMinor, VersionBuild); }
        }


        public override string ToString()
        {
            return "(ProductComponent: (" + Type.ToString() + ") " + DefinitionName + " " + Version + " InstallOption: " + InstallOption.ToString() + ")";
        }

        object ICloneable.Clone()
        {
            return this.Clone(PL);
        }

        IProductComponentBase IProductComponentBase.Clone(ProductListing pl)
        {
            return Clone(pl);
        }

        public override ProductComponent<T, TE> Clone(ProductListing pl)
        {
            // GetCloneInstance builds the subclass-specific copy; the overload below then copies
            // the install option onto it.
            return Clone(GetCloneInstance(pl));
        }

        public ProductComponent<T, TE> Clone(ProductComponent<T,TE> clonedProductComponent)
        {
            // Copies the raw field, so a stored option carries over even where the getter hides
            // it.
            clonedProductComponent._installOption = _installOption;
            return clonedProductComponent;
        }

        public abstract TE GetEntity();

        public abstract ProductComponent<T, TE> GetCloneInstance(ProductListing pl);
    }
}
