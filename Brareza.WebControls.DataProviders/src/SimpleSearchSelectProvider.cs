/*
 * In-memory search-select provider filled through AddItem. GetMatches filters items by their
 * display text, and GetMatchByValue looks one up by its value. Items are stored with the value as
 * the dictionary key and the text as the entry.
 */
using System.Collections.Generic;

namespace Brareza.WebControls.DataProviders {

    public class SimpleSearchSelectProvider : ISearchSelectProvider {

        /// <summary>
        /// Keyed by value, so adding a duplicate value makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, string> Items = new Dictionary<string, string>();
        public bool EnableMidStringMatching = false;
        /// <summary>
        /// The parameter order is swapped on storage: value becomes the key and text becomes the
        /// entry.
        /// </summary>
        public void AddItem(string text, string value) {
            this.Items.Add(value, text);
        }
        private string type = string.Empty;
        #region ISearchSelectProvider Members

        public string Type {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Text is compared ignoring case under the current culture. For search "ap", prefix mode
        /// matches "Apple" only, while mid-string mode also matches "Grape", where "ap" sits at
        /// index 2. The type parameter is used here, not the Type property.
        /// </summary>
        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type) {
            IList<ISearchSelectItem> _items = new List<ISearchSelectItem>();

            int i = 0;
            foreach (KeyValuePair<string, string> onePair in Items) {
                if (
                    (
                    !EnableMidStringMatching &&
                    onePair.Value.IndexOf(searchString, System.StringComparison.CurrentCultureIgnoreCase) == 0
                    ) ||
                    (
                    EnableMidStringMatching &&
                    onePair.Value.IndexOf(searchString, System.StringComparison.CurrentCultureIgnoreCase) > -1
                    )
                    ) {
                    // A match must also start with the type argument, and an empty type passes
                    // every text because IndexOf("") returns 0. maxResults is parsed on each
                    // match, so a non-numeric value throws FormatException. A value of "0" yields
                    // an empty list, and i counts only the items actually added.
                    if (i < int.Parse(maxResults) && onePair.Value.IndexOf(type, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                        SearchSelectItem item = new SearchSelectItem();
                        item.Text = onePair.Value;
                        item.Value = onePair.Key;

                        _items.Add(item);
                        i++;
                    }
                }
            }
            return _items;
        }
        #endregion

        /// <summary>
        /// Compares keys with ordinal string equality. When nothing matches it returns a new, empty
        /// SearchSelectItem rather than null.
        /// </summary>
        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value) {
            SearchSelectItem item = new SearchSelectItem();
            foreach (KeyValuePair<string, string> onePair in Items) {
                if (onePair.Key == value) {
                    item.Text = onePair.Value;
                    item.Value = onePair.Key;
                    return item;
                }
            }

            return item;
        }
    }
}
