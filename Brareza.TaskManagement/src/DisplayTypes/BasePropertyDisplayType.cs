using System;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.DisplayTypes
{
    /// <summary>
    /// The item that describes a kind of task property value: its .NET type and the conversion of values
    /// of other types into it (used when one task's output feeds another task's input).
    /// </summary>
    public abstract class BasePropertyDisplayType : Item
    {
        public abstract string DisplayName { get; }

        public abstract Type FrameworkType { get; }

        /// <summary>
        /// The types Convert accepts; null accepts any type.
        /// </summary>
        public abstract Type[] CanConvertFrom { get; }

        public virtual bool MultiSelect
        {
            get { return false; }
        }

        public abstract object Convert(object from);
    }
}
