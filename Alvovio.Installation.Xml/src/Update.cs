using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// A product that this product updates, with the priority of the update.
    /// </summary>
    [Serializable]
    public class Update : ProductReference<Update>
    {
        public Update(Guid productInstallGuid, ProductListing pl) : base(pl)
        {
            ProductInstallGuid = productInstallGuid;
        }

        public ProductUpdatePriority UpdatePriority { get; set; }

        protected override Update CloneImpl(ProductListing pl)
        {
            return new Update(ProductInstallGuid, pl) { UpdatePriority = UpdatePriority };
        }
    }
}
