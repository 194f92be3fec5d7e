namespace Brareza.DotNetLib.Collections
{

    /// <summary>
    /// Specifies the implementor has a string value that can be used to sort objects.
    /// </summary>
    public interface IStringSortable
    {

        /// <summary>
        /// A string that is easily accessible and can be used to sort objects based on the value of the string.
        /// </summary>
        string SortString { get; }
    }
}
