/*
 * Represents a named base EULA in a product listing, whose Text is its localized Text property
 * resolved in the current culture. Constructing one registers it in the given listing's BaseEulas
 * under its definition name.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable()]
    public class BaseEula : LocalizedEntity<BaseEula>
    {
        private string _definitionName;

        public BaseEula(string definitionName, ProductListing pl)
            : base(pl)
        {
            _definitionName = definitionName;
            pl.BaseEulas.Add(definitionName, this);
        }

        public string DefinitionName
        {
            get { return _definitionName; }
        }
        public string Text
        {
            get { return GetProperty("Text").CurrentCultureString; }
        }

        public override string ToString()
        {
            return "(BaseEula: " + DefinitionName + ")";
        }

        /// <summary>
        /// The clone is built through the constructor, so it is registered in the target listing pl
        /// before its strings are copied from this one.
        /// </summary>
        public override BaseEula Clone(ProductListing pl)
        {
            var ret = new BaseEula(this.DefinitionName, pl);
            ret.CopyStrings(this);
            return ret;
        }
    }
}
