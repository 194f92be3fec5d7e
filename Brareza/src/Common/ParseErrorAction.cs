namespace Brareza.Common
{
    /// <summary>
    /// What a parser does with a value it cannot read.
    /// </summary>
    public enum ParseErrorAction
    {
        ThrowException,
        Skip,
    }
}
