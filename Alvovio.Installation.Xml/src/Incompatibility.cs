/*
 * Marks another product, identified by install GUID, as incompatible. Equality compares only that
 * GUID. Cloning keeps the GUID but does not copy AllVersions.
 */
using System;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class Incompatibility : ProductReference<Incompatibility>, IEquatable<Incompatibility>
    {
        public Incompatibility(Guid productInstallGuid, ProductListing pl) : base(pl)
        {
            ProductInstallGuid = productInstallGuid;
        }

        public bool AllVersions { get; set; }

        protected override Incompatibility CloneImpl(ProductListing pl)
        {
            return new Incompatibility(ProductInstallGuid, pl);
        }

        public override string ToString()
        {
           return "(Incompatible with product: " + ProductName + " " + Version + " {"+ProductInstallGuid+"}";
        }

        /// <summary>
        /// Two incompatibilities are equal when they name the same product GUID, whatever their
        /// AllVersions values. A null argument is never equal.
        /// </summary>
        public bool Equals(Incompatibility other)
        {
            if (other != null && ProductInstallGuid==other.ProductInstallGuid)
            {
                return true;
            }
            return false;
        }
    }
}
