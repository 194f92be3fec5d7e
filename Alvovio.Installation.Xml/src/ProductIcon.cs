using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// An icon image held once by the listing under its id; registers itself there on
    /// construction.
    /// </summary>
    [Serializable]
    public class ProductIcon : PLEntity<ProductIcon>
    {
        /// <summary>
        /// Id of the icon given to products that name no icon or an unknown one.
        /// </summary>
        public static readonly Guid DefaultId = Guid.Empty;

        private DateTime _updateDate = DateTime.MinValue;

        public ProductIcon(Guid id, ProductListing pl) : base(pl)
        {
            Id = id;
            pl.ProductIcons.Add(id, this);
        }

        public Guid Id { get; private set; }

        public byte[] ImageBytes { get; set; }

        public DateTime UpdateDate
        {
            get { return _updateDate == DateTime.MinValue ? DateTime.UtcNow : _updateDate; }
            set { _updateDate = value; }
        }

        public string GetSerializedImage()
        {
            return Convert.ToBase64String(ImageBytes ?? new byte[0]);
        }

        /// <summary>
        /// An icon the target listing already holds under this id is returned as it is.
        /// </summary>
        public override ProductIcon Clone(ProductListing pl)
        {
            ProductIcon icon;
            if (pl.ProductIcons.TryGetValue(Id, out icon))
                return icon;
            return new ProductIcon(Id, pl) { ImageBytes = ImageBytes, _updateDate = _updateDate };
        }
    }
}
