using Brareza.NS.Exceptions;

namespace Brareza.Resource
{
    /// <summary>
    /// Exception generated when key lookups return duplicated values.
    /// </summary>
    public class BrireRenDuplicatedKeyValueException : BrireRenException
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        public BrireRenDuplicatedKeyValueException()
        {
        }
    }
}
