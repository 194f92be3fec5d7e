/*
 * Groups the enumerations for filter terms: which product field a term tests, whether it must
 * match or not, and how terms combine.
 */
using System;

namespace Brareza.SoftwareManagement.SDK
{
    public class FilterDefinitions
    {
        public enum ArgType
        {
            Name = 0,
            Company = 1,
            Version = 2
        }

        public enum PredicateType
        {
            Like = 0,
            NotLike = 1
        }

        public enum Operations
        {
            Or = 0,
            And = 1
        }
    }
}
