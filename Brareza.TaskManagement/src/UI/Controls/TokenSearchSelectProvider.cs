/*
 * Supplies the search-select picker with tokens from BaseToken.GetTokensByName. GetMatchByValue
 * turns a stored value back into one item. GetMatches returns a list sorted by name and filtered
 * by a case-insensitive substring found in either the token name or its base token name. Each
 * result is shown as "Name (BaseTokenName)" with BaseTokenName as the value. Both methods catch
 * any exception, log it and return a fallback instead of failing the callback.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Tokens;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
    public class TokenSearchSelectProvider : ISearchSelectProvider
    {

		#region IProvider Members

		[CallbackControlPermissible(true)]
		public ISearchSelectItem GetMatchByValue(string value)
        {
            try
            {
                if (!String.IsNullOrEmpty(value))
                {
                    IDictionary<string, BaseToken> list = BaseToken.GetTokensByName();
                    BaseToken token;
                    // A hit shows only the token name, without the "(BaseTokenName)" suffix that
                    // GetMatches adds.
                    if (list.TryGetValue(value.ToUpper(), out token))
                    {
                        return new SearchSelectItem(token.Name, token.BaseTokenName);
                    }
                }
            }
            catch (System.Exception e)
            {
                EventLog.ReportVerbose(String.Format("TokenSearchSelectProvider.GetMatchByValue(): error getting token list: {0}", e));
            }
            // On no match, empty input or an error, the raw value serves as both the display text
            // and the value, so the picker still shows what was stored.
            return new SearchSelectItem(value, value);
        }

		[CallbackControlPermissible(true)]
		public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
		{
			var results = new List<ISearchSelectItem>();

            try
            {
                IDictionary<string, BaseToken> tokenList = BaseToken.GetTokensByName();
                EventLog.ReportVerbose(String.Format("TokenSearchSelectProvider.GetMatches(): Adding {0} tokens", tokenList.Count));
                List<BaseToken> searchList = new List<BaseToken>();
                searchList.AddRange(tokenList.Values);
                // Sorting comes before filtering and capping, so the cap keeps the matches that
                // come first alphabetically.
                searchList.Sort(new TokenSearchSelectComparer());
                int i;
                // If maxResults is not a number, i stays 0.
                Int32.TryParse(maxResults, out i);
                if (!String.IsNullOrEmpty(searchString))
                {
                    for (int x = 0; x < searchList.Count; x++)
                    {
                        BaseToken token = searchList[x];
                        //since there can be many tokens with the same display name at different locations, it may be important for users to see the token name.
                        //for now just including both the display name and the token name in both cases.
                        if (-1 != token.Name.IndexOf(searchString, 0, StringComparison.OrdinalIgnoreCase) ||
                            -1 != token.BaseTokenName.IndexOf(searchString, 0, StringComparison.OrdinalIgnoreCase))
                        {
                            results.Add(new SearchSelectItem(String.Format("{0} ({1})", token.Name, token.BaseTokenName), token.BaseTokenName));
                            // The check runs after adding, so up to i+1 items come back:
                            // maxResults "10" gives at most 11, and a value that doesn't parse
                            // gives 1.
                            if (results.Count > i)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty search lists every token in name order, under the same cap.
                    for (int x = 0; x < searchList.Count; x++)
                    {
                        BaseToken token = searchList[x];
                        results.Add(new SearchSelectItem(String.Format("{0} ({1})", token.Name, token.BaseTokenName), token.BaseTokenName));
                        if (results.Count > i)
                        {
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any items added before the failure are still returned.
                EventLog.ReportError(String.Format("TokenSearchSelectProvider.GetMatches(): error getting token list: {0}", e));
            }

			return results;
		}

        internal class TokenSearchSelectComparer : IComparer<BaseToken>
        {
            #region IComparer<BaseToken> Members

            public int Compare(BaseToken x, BaseToken y)
            {
                // Ordinal, case-insensitive order on the display name only; List.Sort is not
                // stable, so tokens with equal names have no set order.
                return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }
            #endregion
        }

		#endregion

    }
}
