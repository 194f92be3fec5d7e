using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.Controls.SelectorWrappers.Selection
{
    /// <summary>
    /// Interface for retrieving selected items
    /// </summary>
    public interface ISelectorWrapperSelectionProvider
    {
        /// <summary>
        /// Return a list of identified resources
        /// </summary>
        Brareza.Common.Collections.Generic.ISet<Guid> ValidateSelection(IEnumerable<Guid> guids);

        /// <summary>
        /// Support retrieving of selected item information 
        /// </summary>
        IList<SelectorWrapperSelectedItem> GetSelection(IEnumerable<Guid> guids);
    }
}
