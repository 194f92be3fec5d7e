using System;
using System.Runtime.InteropServices;

namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// Guarantees that implementing objects are universally indentifiable.
    /// </summary>
    [Guid("C08AE3D4-BE69-4c74-9C09-E0568A5850E0")]
    public interface ISellarixUnique
    {
        /// <summary>
        /// Gets or sets the unique guid for the object. This guid should be
        /// unique for all objects of the same type in the system at all times.
        /// </summary>
        Guid UniqueId { get; set; }
    }
}
