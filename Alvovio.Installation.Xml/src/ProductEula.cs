using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// A product's EULA: a base EULA of the listing plus the product's own addendum text.
    /// </summary>
    [Serializable]
    public class ProductEula : LocalizedEntity<ProductEula>
    {
        public ProductEula(ProductListing pl) : base(pl)
        {
        }

        public BaseEula BaseEula { get; set; }

        public string AddendumText
        {
            get { return GetProperty("AddendumText").CurrentCultureString; }
        }

        public override ProductEula Clone(ProductListing pl)
        {
            var ret = new ProductEula(pl) { BaseEula = BaseEula == null ? null : pl.CloneBaseEula(BaseEula) };
            ret.CopyStrings(this);
            return ret;
        }
    }
}
