using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brareza.SoftwareManagement.Utilities
{
    /// <summary>
    /// Helper methods and extension methods for working with software products definition filters.
    /// </summary>
    internal static class SoftwareProductFilterHelper
    {

		#region Private methods

		/// <remarks>
        /// Splits up the "+", " -" and "|" operators of a tokenized legacy filter and
        /// builds a DNF out of the remaining filter values.
        /// </remarks>
        private static FilterDNFTreeMonoid LegacyFilterToDnf(SoftwareProductFilterType filterType, IEnumerable<string> tokens)
        {
            // The tokens are the operands and operators of a legacy filter from Regex.Split, so
            // the list alternates operand, operator, operand. Stripping '%' removes the SQL
            // wildcards, which are added back in GetFilterString.
            var trimmed = tokens.Select(
                token => token.Trim('%')).ToList();

            // An empty list yields an empty DNF. Because the public overload trims and splits
            // first, a null or blank filter reaches this point as one empty operand, not as an
            // empty list.
            if (trimmed.Count == 0)
            {
                return FilterDNFTreeMonoid.Empty();
            }
            else if (trimmed.Count == 1)
            {
                return new FilterDNFTreeMonoid(new FilterToken { Value = trimmed[0], Type = filterType });
            }
            else if (trimmed.Count == 2)
            {
                // Two tokens would be an operand and a dangling operator. The public overload
                // trims trailing operators first, so reaching this count means the split produced
                // an odd shape.
                throw new InvalidOperationException();
            }
            else
            {
                // The expression is folded from the right. The last operand and the operator
                // before it combine with the DNF of everything to their left, so "a + b | c"
                // becomes (a AND b) OR c. The operators are applied left to right and none binds
                // tighter than another.
                var dnf1 = new FilterDNFTreeMonoid(new FilterToken { Value = trimmed.Last(), Type = filterType });
                // The operator sits second from the end. The minus operator is stored as " -" with
                // its leading space, because only a dash after a space counts as exclusion; a dash
                // inside a word like "x-64" does not.
                string op = trimmed[trimmed.Count - 2];
                if (op == "+")
                {
                    //// x + y === x /\ y
                    var dnfSubTree = LegacyFilterToDnf(filterType, trimmed.Take(trimmed.Count - 2).ToList());
                    //.. we use conjuctive monoid operator here
                    return dnfSubTree.ConjuctiveCombine(dnf1);
                }
                else if (op == " -")
                {
                    //// x - y === x /\ !y
                    dnf1 = new FilterDNFTreeMonoid(new FilterToken { Value = $"!{trimmed.Last()}", Type = filterType });
                    // The '!' prefix marks the operand as negated. GetFilterString removes it and
                    // moves it in front of the finished pattern.
                    var dnfSubTree = LegacyFilterToDnf(filterType, trimmed.Take(trimmed.Count - 2).ToList());
                    //.. we use conjuctive monoid operator here
                    return dnfSubTree.ConjuctiveCombine(dnf1);
                }
                else if (op == "|")
                {
                    //// x | y
                    var dnfSubTree = LegacyFilterToDnf(filterType, trimmed.Take(trimmed.Count - 2).ToList());
                    //.. we use dsjuctive monoid operator here
                    return dnfSubTree.DisjuctiveCombine(dnf1);
                }
                else
                {
                    // The token is not one of the three operators, so the split did not alternate
                    // operand and operator.
                    throw new InvalidOperationException();
                }
            }
        }

	    /// <summary>
	    /// Escapes problematic legacy tokens in text.
	    /// </summary>
	    /// <remarks>
		/// Escapeing rules are as follows:
		/// <list type="bullet">
		/// <item>replace '+' with '$PLUS$'.</item>
		/// <item>replace '|' with '$PIPE$'.</item>
		/// <item>replace ' -' with '$MINUS$'.</item>
		/// </list>
	    /// </remarks>
	    internal static string EscapeFilterString(string strIn)
	    {
			// The order is part of the rule: '+' and '|' are escaped before " -".
			// UnescapeFilterString must stay the exact inverse, or quoted operators will come back
			// altered.
			return strIn.Replace("+", "$PLUS$")
					.Replace("|", "$PIPE$")
					.Replace(" -", "$MINUS$");
		}

	    /// <summary>
	    /// Unescapes previously escaped tokens in filter text.
	    /// </summary>
	    /// <remarks>
		/// Unescapeing rules that reflects changes that were made in
		/// <see cref="EscapeFilterString"/> method.
		///
		/// <list type="bullet">
		/// <item>replace '$PLUS$' with '+'.</item>
		/// <item>replace '$PIPE$' with '|'.</item>
		/// <item>replace '$MINUS$' with ' -'.</item>
		/// </list>
	    /// </remarks>
	    internal static string UnescapeFilterString(string strIn)
	    {
			// This reverses EscapeFilterString. It runs on every token after the operator split,
			// so any literal text that already contained "$PLUS$" will also be turned into '+'.
			return strIn.Replace("$PLUS$", "+")
				.Replace("$PIPE$", "|")
				.Replace("$MINUS$", " -");
		}

		/// <summary>
		/// Converts a legacy DB-stored filter encoded as a string into a DNF of filter tokens.
		/// </summary>
		/// <param name="filterType">Specifies type of legacy filter that should be converted.</param>
		/// <param name="filterString">Input legacy filter value (raw string value from DB).</param>
		internal static FilterDNFTreeMonoid LegacyFilterToDnf(SoftwareProductFilterType filterType, string filterString)
		{
			// A null filter is treated as empty. It then becomes a single empty operand, which
			// DnfTreeToSoftwareProdutFilters drops.
			if (filterString == null)
				filterString = string.Empty;
			
            // Leading operators are trimmed, but a leading '-' is kept. Trailing operators
            // including '-' are trimmed, so that LegacyFilterToDnf never sees a dangling operator.
            // For example, "+foo|" becomes "foo".
            string filter = filterString.TrimStart(" +|".ToCharArray()).TrimEnd(" +-|".ToCharArray());
            if (filter.StartsWith("-"))
            {
                // A leading dash has no space before it. Adding one turns "-foo" into " -foo", so
                // it splits as an exclusion operator.
                filter = " " + filter;
            }

            // The capturing group keeps each quoted run as its own element. The lazy ".*?" pairs
            // quotes from the left, and an unmatched quote is left as plain text.
            var quoteSplits = Regex.Split(
				filter, "(\".*?\")");

			string pass1 = quoteSplits.Aggregate(
				string.Empty,
				(acc, token) =>
				{
					// Operators inside quotes are escaped so they survive the split, and the
					// quotes themselves are dropped. For example, "\"a+b\"" becomes "a$PLUS$b".
					if (token.Length > 1 && token.StartsWith("\"") && token.EndsWith("\""))
					{
						var removed = EscapeFilterString(token);
						return acc + removed.Substring(1, removed.Length - 2);
					}
					return acc + token;
				});
			
			// The capture groups keep the operators in the result, giving an alternating
			// operand/operator list. Unescaping happens only after the split, so quoted operators
			// come back as literal text inside their operand.
			var unescapedTokens = Regex.Split(pass1, "(\\+)|( -)|(\\|)").Select(
				UnescapeFilterString).ToList();
			
			return LegacyFilterToDnf(filterType, unescapedTokens);
		}

		/// <summary>
		/// Converts a legacy DB-stored filter encoded as name, company and version strings into a DNF of filter tokens.
		/// </summary>
		/// <param name="nameFilter">Input legacy name filter value (raw string value from DB).</param>
		/// <param name="companyFilter">Input legacy company filter value (raw string value from DB).</param>
		/// <param name="versionFilter">Input legacy version filter value (raw string value from DB).</param>
		internal static FilterDNFTreeMonoid LegacyFilterToDnf(string nameFilter, string companyFilter, string versionFilter)
		{
			// The three fields are ANDed together. Each field's own ORs are distributed by
			// ConjuctiveCombine, so one stored row comes out per resulting conjunction.
			return LegacyFilterToDnf(SoftwareProductFilterType.ByName, nameFilter)
				.ConjuctiveCombine(LegacyFilterToDnf(SoftwareProductFilterType.ByCompany, companyFilter))
				.ConjuctiveCombine(LegacyFilterToDnf(SoftwareProductFilterType.ByVersion, versionFilter));
		}

		#endregion

	    /// <summary>
	    /// Converts a legacy software product filter object into stream of new <see cref="SoftwareProductFilter"/> objects.
	    /// </summary>
	    /// <remarks>
	    /// This method is used with an migration tool which translates SMF legacy filter definitions from 1.7.0
	    /// form al least stable release of SMF 1.8.0
	    /// </remarks>
	    /// <param name="legacyFilter">Legacy product filter instance</param>
		public static IEnumerable<SoftwareProductFilter> ConvertLegacySoftwareProductFilter(
		    LegacySoftwareProductFilter legacyFilter)
		{
			// This throws if legacyFilter is null. It also throws InvalidOperationException when a
			// field's operator sequence cannot be parsed.
			var dnfTree = LegacyFilterToDnf(
				legacyFilter.NameFilter, legacyFilter.CompanyFilter, legacyFilter.VersionFilter);
			
			return DnfTreeToSoftwareProdutFilters(dnfTree.DnfTree, legacyFilter.ProductGuid);
	    }

	    /// <summary>
	    /// Converts stream of legacy software product filter object into stream of new <see cref="SoftwareProductFilter"/> objects.
	    /// </summary>
	    /// <remarks>
	    /// This method is used with an migration tool which translates SMF legacy filter definitions from 1.7.0
	    /// form al least stable release of SMF 1.8.0
	    /// </remarks>
	    /// <param name="legacyFilters">Stream of legacy product filter instance</param>
	    public static IEnumerable<SoftwareProductFilter> ConvertLegacySoftwareProductFilters(
		    IEnumerable<LegacySoftwareProductFilter> legacyFilters)
	    {
			// This is lazy, so parsing errors surface only while the result is being enumerated.
			return legacyFilters.SelectMany(ConvertLegacySoftwareProductFilter);
	    }

	    #region Private methods

	    /// <summary>
	    /// Converts a list of <see cref="FilterToken"/> objects into a string token representation required
	    /// to represent query tokens in the <see cref="SoftwareProductFilter"/> form.
	    /// </summary>
	    /// <param name="filterList">List of filter tokens from query, that have limited type.</param>
	    /// <param name="nIndex">Index of query token</param>
	    internal static string GetFilterString(List<FilterToken> filterList, int nIndex)
	    {
			// Slots past the end of the conjunction give null, which marks an unused FilterN
			// column.
			if (nIndex >= filterList.Count) return null;
			bool isNegative = false;
			// Values are lower-cased before being stored, so the stored patterns are always lower
			// case.
			string filterValue = filterList[nIndex].Value.ToLower();
			if (filterValue.StartsWith("!"))
			{
			    filterValue = filterValue.Substring(1);
			    isNegative = true;
			}

		    string filterString = null;
			switch (filterList[nIndex].Type)
			{
				case SoftwareProductFilterType.ByName:
				    // The interpolated string doubles the braces. For value "foo", ByName gives
				    // "%{{%foo%}}%", ByCompany gives "%{(%foo%)}%" and ByVersion gives
				    // "%{<foo%>}%".
				    filterString = $"%{{{{%{filterValue}%}}}}%";
					break;
				case SoftwareProductFilterType.ByCompany:
				    filterString = $"%{{(%{filterValue}%)}}%";
					break;
				case SoftwareProductFilterType.ByVersion:
				    filterString = $"%{{<{filterValue}%>}}%";
					break;
			}
		    // The '!' goes in front of the whole pattern, for example "!%{{%foo%}}%".
		    if (!string.IsNullOrEmpty(filterString) & isNegative) filterString = $"!{filterString}";
		    return filterString;
		}

	    /// <summary>
	    /// Converts a stroed software product filter represenation <see cref="SoftwareProductFilter"/>
	    /// into a LINQ-able stream of filter token strings.
	    /// </summary>
	    internal static List<string> ToFilterList(this SoftwareProductFilter filter)
	    {
			// Null columns are skipped, so the list holds only the used slots, in column order.
			var retList = new List<string>();

			if (filter.Filter1 != null)
				retList.Add(filter.Filter1);
			if (filter.Filter2 != null)
				retList.Add(filter.Filter2);
			if (filter.Filter3 != null)
				retList.Add(filter.Filter3);
			if (filter.Filter4 != null)
				retList.Add(filter.Filter4);
			if (filter.Filter5 != null)
				retList.Add(filter.Filter5);
			if (filter.Filter6 != null)
				retList.Add(filter.Filter6);
			if (filter.Filter7 != null)
				retList.Add(filter.Filter7);
			if (filter.Filter8 != null)
				retList.Add(filter.Filter8);
			if (filter.Filter9 != null)
				retList.Add(filter.Filter9);
			if (filter.Filter10 != null)
				retList.Add(filter.Filter10);

			return retList;
	    }

	    /// <summary>
	    /// Converts a DNF tree representation into set of software product filters, which format should
	    /// be used internally when storing filter definition of a single defined product in DB.
	    /// </summary>
	    /// <param name="dnfTree">DNF tree structure.</param>
	    /// <param name="productGuid">`ProductGuid` that should be bound to transformation input.</param>
	    internal static IEnumerable<SoftwareProductFilter> DnfTreeToSoftwareProdutFilters(
			List<List<FilterToken>> dnfTree,
			Guid productGuid)
	    {
			//// NOTE: the resulting filter sequence is returned in reversed order
		    return dnfTree.Select(dl =>
		    {
			    // Empty and bare "%" values carry no condition and are dropped. Only the first ten
			    // remaining tokens fit into Filter1..Filter10; any beyond that are not stored.
			    var cdl             = dl.Where(cl => cl.Value.Length != 0 && cl.Value != "%").ToList();			    
			    var productFilter = new SoftwareProductFilter
			    {
				    ProductGuid = productGuid,
				    Filter1 = GetFilterString(cdl, 0),
				    Filter2 = GetFilterString(cdl, 1),
				    Filter3 = GetFilterString(cdl, 2),
				    Filter4 = GetFilterString(cdl, 3),
				    Filter5 = GetFilterString(cdl, 4),
				    Filter6 = GetFilterString(cdl, 5),
				    Filter7 = GetFilterString(cdl, 6),
				    Filter8 = GetFilterString(cdl, 7),
				    Filter9 = GetFilterString(cdl, 8),
				    Filter10 = GetFilterString(cdl, 9)
			    };

			    return productFilter;
		    }).Reverse();

	    }
	    #endregion
    }
}
