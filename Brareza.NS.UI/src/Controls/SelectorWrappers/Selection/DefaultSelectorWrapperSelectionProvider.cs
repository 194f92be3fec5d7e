using System;
using System.Collections.Generic;


using Brareza.Common.Collections.Generic;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls.SelectorWrappers.Selection
{
    using Brareza.Common.Collections.Generic;
    /// <summary>
    /// Returns back the exact values provided to the wrapper as selected.
    /// </summary>
    public class DefaultSelectorWrapperSelectionProvider : ISelectorWrapperSelectionProvider
    {
        /// <summary>
        /// Validates the selection based on item read permissions.
        /// </summary>
        /// <param name="guids">The attempted selection.</param>
        /// <returns></returns>
        public ISet<Guid> ValidateSelection(IEnumerable<Guid> guids)
        {
            if (guids == null)
                throw new ArgumentNullException("guids");

            // Returns only the GUIDs the current user can read.
            return SecurityCache.DemandForItems(guids, new Guid[] { SecurityPermissionConstant.Read }, true);
        }


        /// <summary>
        /// Gets the selection for the given list of guids.
        /// </summary>
        /// <param name="guids"></param>
        /// <returns></returns>
        public IList<SelectorWrapperSelectedItem> GetSelection(IEnumerable<Guid> guids)
        {
            if(guids == null)
                throw new ArgumentNullException("guids");

            List<BrarezaString> strings = new List<BrarezaString>();
            foreach (Guid guid in guids)
                strings.Add(new BrarezaString(guid, "item.name"));

            // Looks up each item's name string. An unresolved name comes back with a null String,
            // which sorts first.
            List<BrarezaString> ret = StringManager2.GetStrings(strings);
            ret.Sort(delegate(BrarezaString left, BrarezaString right)
            {
                // This is an approximation of a null < non-null < String rule that
                // is greater or equal to all the real sort stuff I could come up
                // with.  We want to capture our nulls early.
                if ((left.String == null) && (right.String == null))
                    return 0;
                if (left.String == null)
                    return -1;
                if (right.String == null)
                    return 1;
                // Non-null names are compared case-insensitively in the current UI culture.
                return string.Compare(
                    left.String, right.String,
                    true, System.Globalization.CultureInfo.CurrentUICulture);
            });
            
            List<SelectorWrapperSelectedItem> retVal = new List<SelectorWrapperSelectedItem>();
            foreach(BrarezaString str in ret)
                retVal.Add(new SelectorWrapperSelectedItem(str.BaseGuid, str.String==null?string.Empty:str.String));

            return retVal;
        }
    }
}
