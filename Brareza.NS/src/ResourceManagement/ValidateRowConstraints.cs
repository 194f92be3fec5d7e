using System;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// ValidateRowConstraints enumeration indicates which constraints should be used in
	/// enforcing return values from DataClass.ValidateRow().
	/// </summary>
	/// <remarks>
	/// This enumeration is a bit-mask.  You can manually OR the values together
	/// to generate your own bit-masks.
	/// </remarks>
    [Flags]
    public enum ValidateRowConstraints
    {
        /// <summary>
        /// Indicates that 'Key' values should be considered when enforcing the return 
        /// value of DataClass.ValidateRow().
        /// </summary>
        Key     = 0x01,
        
        /// <summary>
        /// Indicates that 'NonNullable' values should be considered when enforcing the
        /// return value of DataClass.ValidateRow().
        /// </summary>
        NonNullable = 0x02
    }
}
