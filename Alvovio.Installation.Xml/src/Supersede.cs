using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// A product that this product replaces.
    /// </summary>
    [Serializable]
    public class Supersede : ProductReference<Supersede>
    {
        public Supersede(Guid productInstallGuid, ProductListing pl) : base(pl)
        {
            ProductInstallGuid = productInstallGuid;
        }

        protected override Supersede CloneImpl(ProductListing pl)
        {
            return new Supersede(ProductInstallGuid, pl);
        }
    }
}
