/*
 * Represents a named billboard in a product listing, made of localized HTML, a background image
 * and a display order. Unlike BaseEula, its constructor does not add it to any collection of the
 * listing.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable()]
    public class Billboard : LocalizedEntity<Billboard>, ICloneable
    {
        private string _billboardName;
        private string _backgroundImage;
        private int _displayOrder;

        public Billboard(string definitionName, ProductListing pl)
            : base(pl)
        {
            _billboardName = definitionName;
        }

        public string DefinitionName
        {
            get { return _billboardName; }
        }
        public string Html
        {
            get { return GetProperty("Html").CurrentCultureString; }
        }
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set { _backgroundImage = value; }
        }
        public int DisplayOrder
        {
            get { return _displayOrder; }
            set { _displayOrder = value; }
        }

        public override string ToString()
        {
            return "(Billboard: " + DefinitionName + " Background: " + BackgroundImage + " Order: " + DisplayOrder.ToString() + ")";
        }

        object ICloneable.Clone()
        {
            // The untyped clone stays in the same listing as this billboard.
            return this.Clone(PL);
        }

        public override Billboard Clone(ProductListing pl)
        {
            var ret = new Billboard(this._billboardName, pl);
            ret._billboardName = this._billboardName;
            ret._backgroundImage = this._backgroundImage;
            ret._displayOrder = this._displayOrder;

            // Html is read in the current culture, so the clone's Html is a new LocalizedString
            // built from that single resolved text.
            var ls = new LocalizedString(this.Html, pl);
            ret.SetProperty("Html", ls);

            return ret;
        }
    }
}
