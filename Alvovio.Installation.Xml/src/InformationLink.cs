/*
 * A link whose text is the "LinkText" localized property in the current language and whose Url is
 * a plain string. A clone copies the Url and shares the source's LocalizedString objects.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class InformationLink : LocalizedEntity<InformationLink>, ICloneable 
    {
        public InformationLink(ProductListing pl)
            : base(pl)
        {
        }

        public String LinkText
        {
            // Throws through GetProperty when "LinkText" was never set.
            get { return GetProperty("LinkText").CurrentCultureString; } 
        }

        public String Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public override string ToString()
        {
           return "(InformationLink: " + LinkText + " (" + Url+ "))";
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        public override InformationLink Clone(ProductListing pl)
        {
            var infolink = new InformationLink(pl) { _url = _url };
            infolink.CopyStrings(this);
            return infolink;
        }

        #endregion

        private string _url;

    }
}
