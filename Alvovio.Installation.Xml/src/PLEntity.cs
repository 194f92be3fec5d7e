/*
 * Base for every entity owned by a ProductListing. PL is set once in the constructor, and Clone
 * rebuilds the entity inside another listing.
 */
namespace Alvovio.Installation.Xml
{
    public abstract class PLEntity<T>
    {
        public abstract T Clone(ProductListing pl);

        protected ProductListing PL { get; private set; }

        protected PLEntity(ProductListing pl)
        {
            PL = pl;
        }
    }
}
