/*
 * Exception contract whose reported flag can be read and set.
 */
namespace Brareza.DotNetLib.Exceptions
{
    internal interface ISellarixException
    {
        bool IsReported { get; set; }
    }
}
