/*
 * Covariant read-only value source, so an IValueSource<string> can stand in for an
 * IValueSource<object>.
 */
namespace Brareza.DotNetLib.Constructs
{
    internal interface IValueSource<out T>
    {
        T Value { get; }
    }
}
