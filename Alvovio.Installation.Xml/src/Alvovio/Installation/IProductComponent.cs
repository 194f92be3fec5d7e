/*
 * Adds a key and an entity getter to IProductComponentBase, both typed by covariant parameters.
 */
namespace Alvovio.Installation
{
    public interface IProductComponent<out T, out TE> : IProductComponentBase
	{
        T ComponentKey { get; }

        TE GetEntity();
	}
}
