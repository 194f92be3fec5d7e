/*
 * Data providers for the operator and value drop-downs of the condition builder in
 * PreviousReturnValueTaskEditControl. GetMatches receives the chosen output in "type". When that
 * contains ".@Success", the lists shrink to Equals alone and to True or False; otherwise all six
 * operators are offered and the typed text is echoed back. Display text is localized through the
 * edit control's resource manager, while the stored value is the ConditionOperator name or a
 * Boolean string. GetMatchByValue maps a stored value back to its display text and falls back to
 * the raw value when it cannot parse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Brareza.WebControls;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Jobs.ConditionControls
{
    [Obsolete("Not in use since 7.5 (Alta)")]
    public class ConditionSearchSelectProvider : ISearchSelectProvider
    {
        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            IList<ISearchSelectItem> list = new List<ISearchSelectItem>();
            return list;
        }

        /// <summary>
        /// Echoes the value as both text and value, with no lookup.
        /// </summary>
        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            return new SearchSelectItem(value, value);
        }
    }

    class ConditionSearchSelectProvider2 : ISearchSelectProvider
    {
        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            IList<ISearchSelectItem> list = new List<ISearchSelectItem>();
            // type must not be null, because Contains is called on it directly.
            if (type.Contains(@".@Success"))
            {
                // A success flag is compared only for equality, so Equals is the only operator
                // offered.
                list.Add(new SearchSelectItem(_rm.GetString("equals"), ConditionOperator.Equals.ToString()));
            }
            else
            {
                list.Add(new SearchSelectItem(_rm.GetString("equals"), ConditionOperator.Equals.ToString()));
                list.Add(new SearchSelectItem(_rm.GetString("notEqual"), ConditionOperator.NotEqual.ToString()));
                list.Add(new SearchSelectItem(_rm.GetString("contains"), ConditionOperator.Contains.ToString()));
                list.Add(new SearchSelectItem(_rm.GetString("notContain"), ConditionOperator.NotContain.ToString()));
                list.Add(new SearchSelectItem(_rm.GetString("greaterThan"), ConditionOperator.GreaterThan.ToString()));
                // SmallerThan is shown under the "lessThan" resource key; the stored value stays
                // "SmallerThan".
                list.Add(new SearchSelectItem(_rm.GetString("lessThan"), ConditionOperator.SmallerThan.ToString()));
            }
            return list;
        }

        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            ConditionOperator op;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. For example,
            // "Contains" maps to the localized "contains" text, while "Foo" comes back as ("Foo",
            // "Foo").
            if (!Enum.TryParse(value, out op))
            {
                return new SearchSelectItem(value, value);
            }
            switch (op)
            {
                case ConditionOperator.Equals:
                    return new SearchSelectItem(_rm.GetString("equals"), value);
                case ConditionOperator.NotEqual:
                    return new SearchSelectItem(_rm.GetString("notEqual"), value);
                case ConditionOperator.Contains:
                    return new SearchSelectItem(_rm.GetString("contains"), value);
                case ConditionOperator.NotContain:
                    return new SearchSelectItem(_rm.GetString("notContain"), value);
                case ConditionOperator.GreaterThan:
                    return new SearchSelectItem(_rm.GetString("greaterThan"), value);
                case ConditionOperator.SmallerThan:
                    return new SearchSelectItem(_rm.GetString("lessThan"), value);
                // Covers parsed values that are not among the six listed, such as an out-of-range
                // number.
                default:
                    return new SearchSelectItem(value, value);
            }
        }
        private static readonly Brareza.NS.Utilities.BrarezaResourceManager _rm = Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager(typeof(PreviousReturnValueTaskEditControl));
    }

    class ConditionSearchSelectProvider3 : ISearchSelectProvider
    {
        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            IList<ISearchSelectItem> list = new List<ISearchSelectItem>();
            if (type.Contains(@".@Success"))
            {
                list.Add(new SearchSelectItem(_rm.GetString("true"), Boolean.TrueString));
                list.Add(new SearchSelectItem(_rm.GetString("false"), Boolean.FalseString));
            }
            else
            {
                // Any typed text is returned as the single match, so a free value passes even
                // though the edit control sets MustMatch.
                list.Add(new SearchSelectItem(searchString, searchString));
            }
            return list;
        }

        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            Boolean tempBool;
            // Boolean.TryParse ignores case, so "TRUE" gets the localized "true" text while
            // keeping "TRUE" as its value.
            if (!Boolean.TryParse(value, out tempBool))
            {
                return new SearchSelectItem(value, value);
            }
            if (true == tempBool)
            {
                return new SearchSelectItem(_rm.GetString("true"), value);
            }
            else
            {
                return new SearchSelectItem(_rm.GetString("false"), value);
            }
        }
        private static readonly Brareza.NS.Utilities.BrarezaResourceManager _rm = Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager(typeof(PreviousReturnValueTaskEditControl));
    }
}
