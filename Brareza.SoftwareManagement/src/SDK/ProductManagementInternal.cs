/*
 * Converts software product filters between legacy strings, normalized token lists, stored data
 * class rows and a public clause tree. Legacy filters are converted through
 * SoftwareProductFilterHelper and then written as rows of the normalized filter data class, or
 * rendered as an XML dataclass string, with columns c1, c2, ... in token order. Reading works in
 * reverse: a product's stored filters are split by token prefix into name, company and version
 * lists, and TokensToExpression folds each list back into one expression string. Convert maps a
 * DNF facet into ORed groups of ANDed literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using System.Text;
using Brareza.Common;
using Brareza.NS.ResourceManagement.Database;
using Brareza.SoftwareManagement.Utilities;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.SDK
{
    internal class ProductManagementInternal
    {
        internal static void CreateProductFilter(LegacySoftwareProductFilter legacyFilter)
        {
            CreateProductFilters(new List<LegacySoftwareProductFilter> { legacyFilter });
        }

        internal static string CreateProductFilterRawDataclass(LegacySoftwareProductFilter legacyFilter)
        {
            return CreateProductFilterRawDataclass(new List<LegacySoftwareProductFilter> { legacyFilter });
        }

        /// <summary>
        /// Emits one row element per converted filter inside a dataclass element carrying the
        /// normalized filter table guid; each token is XML-escaped into attribute c1, c2, ... by
        /// position.
        /// </summary>
        internal static string CreateProductFilterRawDataclass(IEnumerable<LegacySoftwareProductFilter> legacyFilters)
        {
            var filters = SoftwareProductFilterHelper.ConvertLegacySoftwareProductFilters(legacyFilters).ToList();
            EventLog.ReportInfo(string.Format(@"Legacy filters converted to {0} new filters.", filters.Count));
            
            var result = new StringBuilder();

            result.AppendFormat(@"<dataclass guid=""{0}"">", Constants.DataClasses.NormalizedSoftwareProductFilter.TableGuid);
            foreach (SoftwareProductFilter filter in filters)
            {
                result.Append(@"<row ");
                // Aggregate is seeded with result, so it appends straight into the shared builder;
                // the zero-based Select index gets 1 added to match the column names.
                SoftwareProductFilterHelper
                        .ToFilterList(filter)
                        .Select((filterString, idx) => new { filterString, idx })
                        .Aggregate(result, (rowStringBuilder, filterTuple) => rowStringBuilder
                        .Append(string.Format(@" c{0}=""{1}""", filterTuple.idx + 1, Escaping.Escape(filterTuple.filterString, EscapeFor.Xml))))
                    .Append(@" />");
            }
            result.AppendLine("</dataclass>");

            return result.ToString();
        }

        internal static void CreateProductFilters(IEnumerable<LegacySoftwareProductFilter> legacyFilters)
        {
            var filters = SoftwareProductFilterHelper.ConvertLegacySoftwareProductFilters(legacyFilters).ToList();
            CreateProductFilters(filters);
        }

        /// <summary>
        /// Adds one row per filter, keyed by its product guid, and commits all rows through one
        /// batch connection; with no filters nothing is committed.
        /// </summary>
        internal static void CreateProductFilters(IReadOnlyCollection<SoftwareProductFilter> filters)
        {
            EventLog.ReportInfo(string.Format(@"Legacy filters converted to {0} new filters.", filters.Count));

            var dataClass = Item.GetItem<DataClass>(Constants.DataClasses.NormalizedSoftwareProductFilter.TableGuid);
            var drSoftwareProductFilters = new DataClassRowCollection(dataClass);

            foreach (SoftwareProductFilter filter in filters)
            {
                drSoftwareProductFilters.AddResource(filter.ProductGuid, false);
                // The accumulator is the next column number starting at 1, so the n-th token goes
                // into column cn.
                SoftwareProductFilterHelper
                    .ToFilterList(filter)
                    .Aggregate(1, (idx, filterString) =>
                    {
                        drSoftwareProductFilters.SetColumn(string.Format("c{0}", idx), filterString);
                        return idx + 1;
                    });
                drSoftwareProductFilters.AddRow();
            }

            if (drSoftwareProductFilters.RowCount > 0)
            {
                using (var connection = new BatchSqlClientConnection())
                {
                    drSoftwareProductFilters.CommitData(connection);
                }
            }
        }

        /// <summary>
        /// Quotes strings that contain +, " -" or |, the separators TokensToExpression emits, so
        /// that text is set apart from them; a null argument throws.
        /// </summary>
        internal static string EnquoteIfNeeded(string filterString)
        {
            if (filterString.Contains("+") || filterString.Contains(" -") || filterString.Contains("|")) { return "\"" + filterString + "\""; }
            return filterString;
        }

        /// <summary>
        /// Takes tokens from the front of each list in turn, removing the same token from the front
        /// of every list that starts with it. A token shared by several lists, or taken from the
        /// last list, is prefixed + (or " -" if negated), otherwise |, and each piece is prepended.
        /// Example: [[a],[b]] gives |a, then +b|a, trimmed to b|a. The lists are emptied in place.
        /// </summary>
        internal static string TokensToExpression(List<List<string>> tokenss)
        {
            string ret = string.Empty;
            long tokensIndex = 0;
            foreach (var tokens in tokenss)
            {
                while (tokens.Any())
                {
                    string token = tokens.First();

                    // Determine and handle negation
                    bool isNegated = false;
                    string noNegationToken;
                    if (token.StartsWith("!"))
                    {
                        isNegated = true;
                        noNegationToken = token.Substring(1);
                    }
                    else
                    {
                        noNegationToken = token;
                    }

                    // Determine and handle wildcard
                    var match = Regex.Match(noNegationToken, @"!?%{[{\(<]%?(.*[^%])%?[}\)>]}%");
                    // Only the text inside the wrapper is kept for output; token keeps its full
                    // form for the matching below.
                    if (match.Success) { noNegationToken = match.Groups[1].Value; }

                    // Quote expression if needed
                    noNegationToken = EnquoteIfNeeded(noNegationToken);

                    // Find all lines in current PF that start with token and remove it from them
                    long tokenCount = 0;
                    // Matching uses the full token, including any ! and wrapper, so negated and
                    // plain tokens with the same text are counted separately.
                    foreach (var tokencs in tokenss)
                    {
                        if (tokencs.Any() && tokencs.First() == token)
                        {
                            tokenCount++;
                            tokencs.RemoveAt(0);
                        }
                    }

                    if (tokenCount > 1 || (tokensIndex + 1 == tokenss.Count())) { ret = (isNegated ? @" -" : @"+") + noNegationToken + ret; }
                    else { ret = @"|" + noNegationToken + ret; }
                }
                ++tokensIndex;
            }
            
            // Removes the separator leading the first piece and any trailing separator characters,
            // e.g. +b|a becomes b|a.
            return ret.TrimStart(" +|".ToCharArray()).TrimEnd(" -+|".ToCharArray());
        }

        /// <summary>
        /// The hash XORs element hashes, so it ignores order and two equal tokens cancel; Equals
        /// still compares the lists in sequence.
        /// </summary>
        internal class ListComparer : IEqualityComparer<List<string>>
        {
            public bool Equals(List<string> x, List<string> y)
            {
                return x.SequenceEqual(y);
            }

            public int GetHashCode(List<string> obj)
            {
                return obj.Aggregate(0, (current, p) => current ^ p.GetHashCode());
            }
        }

        /// <summary>
        /// Per filter, keeps only tokens starting with % or !% plus tokenFilter, e.g. {{ for name,
        /// and reverses them. Duplicate lists are dropped, keeping the first, and the outer list is
        /// reversed; filters without such tokens give empty lists, which TokensToExpression skips.
        /// </summary>
        internal static List<List<string>> GetFilteredTokens(IEnumerable<SoftwareProductFilter> productFilters, string tokenFilter)
        {
            var ret = productFilters.Select(productFilter =>
            {
                var result = SoftwareProductFilterHelper.ToFilterList(productFilter).Where(filter => filter.StartsWith("%" + tokenFilter) || filter.StartsWith("!%" + tokenFilter)).ToList();
                result.Reverse();
                return result;
            })
            .Distinct(new ListComparer()).ToList();
            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// With no stored filters all three strings come back empty and the method still returns
        /// true.
        /// </summary>
        internal static bool GetProductFilterStrings(Guid guidSoftwareProduct, out string nameFilter, out string companyFilter, out string versionFilter, ISMFDataAccess invDataAccess)
        {
            var facetList = invDataAccess.GetSoftwareProductFilters(guidSoftwareProduct).ToList();
            nameFilter = TokensToExpression(GetFilteredTokens(facetList, @"{{"));
            companyFilter = TokensToExpression(GetFilteredTokens(facetList, @"{("));
            versionFilter = TokensToExpression(GetFilteredTokens(facetList, @"{<"));
            return true;
        }

        /// <summary>
        /// The setters are internal, so only this assembly fills these holders.
        /// </summary>
        class FilterLiteral : IFilterLiteral
        {
            public FilterDefinitions.ArgType FirstArgument { get; internal set; }
            public FilterDefinitions.PredicateType Predicate { get; internal set; }
            public string SecondArgument { get; internal set; }
        }
        class FilterLiterals : IFilterLiterals
        {
            public FilterDefinitions.Operations Glue { get; internal set; }
            public IEnumerable<IFilterLiteral> Clauses { get; internal set; }
        }
        class FilterClauses : IFilterClauses
        {
            public FilterDefinitions.Operations Glue { get; internal set; }
            public IEnumerable<IFilterLiterals> Clauses { get; internal set; }
        }

        /// <summary>
        /// A value starting with ! becomes NotLike with the ! removed, any other value Like, and a
        /// null or empty value a null literal. The node type is cast directly to ArgType, so their
        /// numeric values must line up. Clauses are deferred LINQ queries that run over the formula
        /// on each enumeration.
        /// </summary>
        internal static IFilterClauses Convert(FilterDNFTreeMonoid formula)
        {
            if (formula != null && formula.DnfTree != null)
            {
                return new FilterClauses
                    {
                        Glue = FilterDefinitions.Operations.Or,
                        Clauses = formula.DnfTree.Select(node => new FilterLiterals
                            {
                                Glue = FilterDefinitions.Operations.And,
                                Clauses = node.Select(andNode => string.IsNullOrEmpty(andNode.Value) 
                                    ? (IFilterLiteral) null 
                                    : new FilterLiteral
                                        {
                                            FirstArgument = (FilterDefinitions.ArgType) andNode.Type,
                                            Predicate = (andNode.Value[0] != '!') ? FilterDefinitions.PredicateType.Like : FilterDefinitions.PredicateType.NotLike,
                                            SecondArgument = (andNode.Value[0] != '!') ? andNode.Value : andNode.Value.Substring(1)
                                        }
                                )
                            })
                    };
            }
            // A null formula or one without a DNF tree gives no clause tree.
            return null;
        }
    }
}
