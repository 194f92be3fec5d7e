/*
 * A listing entity that holds a license GUID and a license model type. Cloning copies both values
 * into a new instance bound to the target ProductListing.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class License : PLEntity<License>, ICloneable
    {
        public License(ProductListing pl)
            : base(pl)
        {
        }

        public Guid LicenseGuid
        {
            get { return _licenseGuid; }
            set { _licenseGuid = value; }
        }

        public LicenseModelType LicenseModel
        {
            get { return _licenseModel; }
            set { _licenseModel = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// The untyped ICloneable clone creates the copy in the entity's own listing.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        public override License Clone(ProductListing pl)
        {
            return new License(pl) { _licenseGuid = _licenseGuid, _licenseModel = _licenseModel };
        }

        #endregion

        private Guid _licenseGuid;
        private LicenseModelType _licenseModel;
    }
}
