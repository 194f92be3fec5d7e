/*
 * A management feature whose display text and description come from localized properties, with a
 * definition name, icon, policy GUID and default setting. Cloning clones the icon into the target
 * listing, copies the plain fields and shares the source's localized strings.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class ManagementFeature : LocalizedEntity<ManagementFeature>, ICloneable
    {
        public ManagementFeature(ProductListing pl)
            : base(pl)
        {
        }

        public String DisplayText
        {
            // Throws through GetProperty when "DisplayText" was never set. Description behaves the
            // same way for "Description".
            get { return GetProperty("DisplayText").CurrentCultureString; }
        }

        public String Description
        {
            get { return GetProperty("Description").CurrentCultureString; }
        }

        public String DefinitionName
        {
            get { return _defName; }
            set { _defName = value; }
        }

        public ProductIcon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public Guid PolicyGuid
        {
            get { return _policyguid; }
            set { _policyguid = value; }
        }

        public FeatureDefaultSetting DefaultSetting
        {
            get { return _option; }
            set { _option = value; }
        }

        public override string ToString()
        {
            return "(ManagementFeature: " + DefinitionName + " {" + PolicyGuid + "} Default: " + DefaultSetting + ")";
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        public override ManagementFeature Clone(ProductListing pl)
        {
            // The icon must be set before cloning, because it is dereferenced to clone it into the
            // target listing.
            var mgmtFeature = new ManagementFeature(pl) { _icon = _icon.Clone(pl), _defName = _defName, _policyguid = _policyguid, _option = _option};
            mgmtFeature.CopyStrings(this);
            return mgmtFeature;
        }

        #endregion

        private ProductIcon _icon;
        private string _defName;
        private Guid _policyguid;
        private FeatureDefaultSetting _option;
    }
}
