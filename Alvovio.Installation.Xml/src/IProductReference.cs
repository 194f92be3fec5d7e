namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Product reference interface.
    /// </summary>
	public interface IProductReference : INameVersion
    {
        /// <summary>
        /// Gets the product.
        /// </summary>
        Product Product { get; }
    }
}
