using System.Collections.Generic;
using System.Linq;

namespace Brareza.SoftwareManagement.Utilities
{
    /// <summary>
    /// A filter in disjunctive normal form: an OR of AND-clauses of tokens. The empty tree is the
    /// identity of both combinations.
    /// </summary>
    public class FilterDNFTreeMonoid
    {
        public List<List<FilterToken>> DnfTree { get; private set; }

        private FilterDNFTreeMonoid(List<List<FilterToken>> tree)
        {
            DnfTree = tree;
        }

        public FilterDNFTreeMonoid(FilterToken token) : this(new List<List<FilterToken>> { new List<FilterToken> { token } })
        {
        }

        public static FilterDNFTreeMonoid Empty()
        {
            return new FilterDNFTreeMonoid(new List<List<FilterToken>>());
        }

        /// <summary>
        /// (a | b) AND (c | d) distributes to a.c | a.d | b.c | b.d.
        /// </summary>
        public FilterDNFTreeMonoid ConjuctiveCombine(FilterDNFTreeMonoid other)
        {
            if (other.DnfTree.Count == 0)
                return this;
            if (DnfTree.Count == 0)
                return other;
            return new FilterDNFTreeMonoid(DnfTree.SelectMany(left => other.DnfTree.Select(right => left.Concat(right).ToList())).ToList());
        }

        public FilterDNFTreeMonoid DisjuctiveCombine(FilterDNFTreeMonoid other)
        {
            return new FilterDNFTreeMonoid(DnfTree.Concat(other.DnfTree).ToList());
        }
    }
}
