using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Base for entries that point at another product of the listing by its install guid; name
    /// and version are read from that product, so it must be in the listing.
    /// </summary>
    [Serializable]
    public abstract class ProductReference<T> : PLEntity<T>, IProductReference
    {
        protected ProductReference(ProductListing pl) : base(pl)
        {
        }

        public Guid ProductInstallGuid { get; protected set; }

        public Product Product
        {
            get { return PL.Products[ProductInstallGuid]; }
        }

        public string ProductName
        {
            get { return Product.Name; }
        }

        public string DefinitionName
        {
            get { return Product.DefinitionName; }
        }

        public int VersionMajor
        {
            get { return Product.VersionMajor; }
        }

        public int VersionMinor
        {
            get { return Product.VersionMinor; }
        }

        public int VersionBuild
        {
            get { return Product.VersionBuild; }
        }

        public string Version
        {
            get { return Product.Version; }
        }

        public System.Version VersionValue
        {
            get { return Product.VersionValue; }
        }

        public override T Clone(ProductListing pl)
        {
            return CloneImpl(pl);
        }

        protected abstract T CloneImpl(ProductListing pl);
    }
}
