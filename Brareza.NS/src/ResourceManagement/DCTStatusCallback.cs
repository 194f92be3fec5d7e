/*
 * Delegate that takes an int percentage and returns nothing.
 */
namespace Brareza.NS.ResourceManagement
{
	public delegate void DCTStatusCallback( int nPercentage );
}
