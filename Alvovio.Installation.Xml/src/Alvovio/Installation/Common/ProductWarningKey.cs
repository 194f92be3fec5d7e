using System;

namespace Alvovio.Installation.Common
{
    /// <summary>
    /// Identifies one warning on a product: its type, how serious it is and whether it disables
    /// the product.
    /// </summary>
    [Serializable]
    public class ProductWarningKey
    {
        /// <summary>
        /// Ordered by severity, lowest first.
        /// </summary>
        public enum WarningReason
        {
            None,
            Warning,
            Error
        }

        public ProductWarningKey(string warningType, WarningReason reason, bool disablesProduct)
        {
            WarningType = warningType;
            Reason = reason;
            DisablesProduct = disablesProduct;
        }

        public string WarningType { get; private set; }

        public WarningReason Reason { get; private set; }

        public bool DisablesProduct { get; private set; }

        public ProductWarningKey Clone()
        {
            return new ProductWarningKey(WarningType, Reason, DisablesProduct);
        }
    }
}
