namespace Brareza.Common.Delegates
{
    /// <summary>
    /// Returns a value of type T.
    /// </summary>
    public delegate T Getter<T>();
}
