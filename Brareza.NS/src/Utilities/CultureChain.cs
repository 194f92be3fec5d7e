/*
 * Resolves, for a given culture, the ordered list of culture names used for search or for
 * localization. Chains are loaded per culture name from the admin database through a stored
 * procedure and kept in a lazily created shared cache. When no row comes back or loading fails,
 * BuildChain derives a chain locally by walking CultureInfo parents against the supported culture
 * list. That supported list is read from the SupportedCulture table and sorted after loading so
 * IsSupported can binary-search it. ClearCache drops cached chains but keeps the supported list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using Brareza.Common.Caching;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.Caching;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Utilities.DataAccessLayer;

namespace Brareza.NS.Utilities {
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    [SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
    [SuppressMessage("ReSharper", "UnusedVariable")]
    internal static class CultureChain {
        /// <summary>
        /// Fallback used by SupportedCultures when the database query throws; the empty string
        /// stands for the invariant culture, which BuildChain adds to a localization chain only
        /// once English has been met.
        /// </summary>
        private static readonly List<string> DefaultSupportedCultures =
            new List<string>(15) { String.Empty, "de", "en", "es", "fr", "it", "ja", "ko", "pt", "ru", "zh-Hans", "zh-Hant" };

        private static readonly IList<string> InvariantChain = new ReadOnlyCollection<string>(new[] { String.Empty });
        private static readonly IList<string> EnglishChain = new ReadOnlyCollection<string>(new[] { "en", String.Empty });

        /// <summary>
        /// Keyed by CultureInfo.Name and created lazily by the Cache property, so ClearCache does
        /// nothing before the first lookup.
        /// </summary>
        private static Cache<string, CultureChainEntry> _cache;

        /// <summary>
        /// Null until the first successful database read; a failed read leaves it null, so the
        /// query is tried again on the next access.
        /// </summary>
        private static List<string> _supported;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ClearCache() {
            if (_cache != null) {
                _cache.Clear();
            }
        }

        private static Cache<string, CultureChainEntry> Cache {
            get {
                if (_cache != null) {
                    return _cache;
                }

                // Double-checked lock: the second null test stops two threads that both saw null
                // from each creating a cache.
                lock (typeof(CultureChain)) {
                    if (_cache != null) {
                        return _cache;
                    }

                    Cache<string, CultureChainEntry> cache =
                        new NSCache<string, CultureChainEntry>("CultureChainCache", general: 10000, timeout: TimeSpan.FromTicks(-1), sync: TimeSpan.FromHours(1));
                    // The barrier makes the fully constructed cache visible to other threads
                    // before the field read by the unlocked fast path is set.
                    Thread.MemoryBarrier();
                    return _cache = cache;
                }
            }
        }

        private static List<string> SupportedCultures {
            get {
                if (_supported != null) {
                    return _supported;
                }

                lock (typeof(CultureChain)) {
                    if (_supported != null) {
                        return _supported;
                    }

                    try {
                        // Sorted after loading because IsSupported uses BinarySearch, which needs
                        // a sorted list to give correct answers.
                        List<string> cultures = DatabaseAbilities.ExecuteStringList("select [Culture] from SupportedCulture");
                        cultures.Sort();
                        Thread.MemoryBarrier();
                        return _supported = cultures;
                    } catch {
                        return DefaultSupportedCultures;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsSupported(string culture) {
            // A non-negative index means an exact match under the list's default comparer; for
            // example "en" is found, while "en-US" is found only if it is listed itself.
            return SupportedCultures.BinarySearch(culture) >= 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEnglishOrInvariant(string culture) {
            // Null, empty and "en" in any letter case count; "en-US" does not, since this is an
            // exact comparison rather than a walk through parent cultures.
            return String.IsNullOrEmpty(culture) || String.Compare(culture, "en", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Cached result for one culture; both chains are wrapped read-only, so callers of Get
        /// cannot change the shared lists.
        /// </summary>
        private class CultureChainEntry {
            public readonly CultureInfo Culture;
            public readonly IList<string> Search;
            public readonly IList<string> Localization;

            public CultureChainEntry(CultureInfo ci, CultureChainRow row) {
                Culture = ci;
                Search = new ReadOnlyCollection<string>(row.Search);
                Localization = new ReadOnlyCollection<string>(row.Localization);
            }
        }

        /// <summary>
        /// Returns the cached chains for ci.Name, loading them from the database on a miss; it
        /// returns null when no row is found or loading fails, which makes Get fall back to
        /// BuildChain.
        /// </summary>
        private static CultureChainEntry GetEntry(CultureInfo ci) {
            CultureChainEntry entry;
            Func<IDatabaseContext, CultureChainRow> loader = null;

            try {
                Cache<string, CultureChainEntry> cache = Cache;
                string key = ci.Name;
                // Holding the cache's own sync object across both lookup and load means concurrent
                // misses for one key run the stored procedure only once.
                lock (cache.InternalSyncObject) {
                    if (cache.TryGetValue(key, out entry)) {
                        return entry;
                    }

                    try {
                        loader = loader ?? (ctx => DataAccessLayer<StringManagerDAL>.Instance.spGetCultureChainEntry(key));
                        CultureChainRow row = AdminDatabaseContext.PerformWithDeadlockRetry(loader, "Loading culture chains.", "CultureChain");
                        // A null row is not cached, so the same culture is queried again on its
                        // next lookup.
                        if (row != null) {
                            entry = new CultureChainEntry(ci, row);
                            cache[key] = entry;
                        }
                    } catch (SqlException err) {
                        // Only SQL error 208 is swallowed and logged as SQL not being ready, so
                        // the default mapping is used; other SQL errors rethrow into the outer
                        // handler.
                        if (err.Number != 208) {
                            throw;
                        }

                        if (EventLog.IsProfile && EventLog.VerboseLevel > 1) {
                            EventLog.ReportException(EventLog.SEVERITY_PROFILE, "SQL is not ready to retrieve culture chain [" + ci + "], default mapping will be used.", err);
                        }
                    }
                }

                return entry;
            } catch (Exception ex) {
                EventLog.ReportException("Failed to retrieve culture chain: [" + ci + "]", ex);
            }

            return null;
        }

        /// <summary>
        /// For a cached entry, any value other than exactly Localization, including combined flags,
        /// gets the Search chain; the computed fallback instead tests the flags with IsSearch and
        /// IsLocalization.
        /// </summary>
        public static IList<string> Get(CultureInfo ci, ECultureChain ecc) {
            CultureChainEntry entry = GetEntry(ci);
            if (entry != null) {
                switch (ecc) {
                    case ECultureChain.Localization:
                        return entry.Localization;
                    default:
                        return entry.Search;
                }
            }

            return BuildChain(ci, ecc);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Search() {
            // The configured override culture wins over the thread's UI culture; if the chain is
            // empty, the culture's own name is returned.
            CultureInfo ci = Configuration.Core.OverrideCultureInfo ?? CultureInfo.CurrentUICulture;
            IList<string> chain = Get(ci, ECultureChain.Search);
            return chain != null && chain.Count > 0 ? chain[0] : ci.Name;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IList<string> Get(string cu, ECultureChain ecc = ECultureChain.Search) {
            // A null name is mapped to the invariant culture.
            return Get(CultureInfo.GetCultureInfo(cu ?? String.Empty), ecc);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetFirst(CultureInfo ci, ECultureChain ecc, string def = null) {
            IList<string> cu = Get(ci, ecc);
            // def is returned when there is no chain or it is empty, as with the computed
            // localization chain of the invariant culture.
            return cu != null && cu.Count > 0 ? cu[0] : def;
        }

        public static string LocalizationCulture {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get {
                // These properties use the thread's CurrentCulture, not CurrentUICulture as
                // Search() does.
                return GetFirst(CultureInfo.CurrentCulture, ECultureChain.Localization, String.Empty);
            }
        }

        public static string SearchCulture {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get {
                return GetFirst(CultureInfo.CurrentCulture, ECultureChain.Search, String.Empty);
            }
        }

        public static CultureInfo LocalizationCultureInfo {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get {
                return GetFirstInfo(CultureInfo.CurrentCulture, ECultureChain.Localization);
            }
        }
        
        public static CultureInfo SearchCultureInfo {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get {
                return GetFirstInfo(CultureInfo.CurrentCulture, ECultureChain.Search);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetFirst(string culture, ECultureChain ecc, string def = null) {
            // Null or empty names return def without resolving any chain.
            return String.IsNullOrEmpty(culture) ? def : GetFirst(CultureInfo.GetCultureInfo(culture), ecc, def);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static CultureInfo GetFirstInfo(CultureInfo ci, ECultureChain ecc, bool returnInvariantIfNotFound = true) {
            string first = GetFirst(ci, ecc);
            // With no first culture, this returns InvariantCulture by default, or null when
            // returnInvariantIfNotFound is false.
            return first != null ? CultureInfo.GetCultureInfo(first) : (returnInvariantIfNotFound ? CultureInfo.InvariantCulture : null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IList<string> BuildChain(CultureInfo ci, ECultureChain ecc) {
            bool isEnglish;
            return BuildChain(ci, ecc, out isEnglish);
        }

        /// <summary>
        /// Walks from ci up through its parents to the invariant culture. For Search the chain is
        /// only ci's own name, so "fr-CA" gives ["fr-CA"]. For Localization each supported ancestor
        /// is added in order, and the invariant name only after an English culture. With the
        /// default list, "en-GB" gives ["en", ""] and "fr-CA" gives ["fr"]. isEnglish reports
        /// whether "en" was met.
        /// </summary>
        private static IList<string> BuildChain(CultureInfo ci, ECultureChain ecc, out bool isEnglish) {
            List<string> chain = new List<string>(5);
            isEnglish = false;

            CultureInfo localized = null;
            for (CultureInfo neutral = ci; neutral != null; neutral = neutral.Parent) {
                if (String.Compare(neutral.Name, "en", StringComparison.OrdinalIgnoreCase) == 0) {
                    isEnglish = true;
                }

                // Search keeps only the first, most specific name; later iterations fall through
                // to the invariant check that ends the loop.
                if (ecc.IsSearch() && chain.Count == 0) {
                    chain.Add(neutral.Name);
                } else {
                    if (ecc.IsLocalization()) {
                        if (SupportedCultures.Contains(neutral.Name)) {
                            if (!String.IsNullOrEmpty(neutral.Name) || isEnglish) {
                                chain.Add(neutral.Name);
                            }
                        } else if (neutral.IsNeutralCulture && localized == null && String.IsNullOrEmpty(neutral.Name)) {
                            localized = neutral;
                        }
                    }

                    // The invariant culture is its own parent, so this break is what ends the
                    // walk.
                    if (String.IsNullOrEmpty(neutral.Name)) {
                        break;
                    }
                }
            }

            // When a non-English culture found nothing supported, the chain falls back to the
            // culture recorded in localized, if there is one.
            if (ecc.IsLocalization() && !isEnglish && chain.Count <= 0) {
                if (localized != null) {
                    chain.Add(localized.Name);
                }
            }

            return chain;
        }
    }

    internal static class CultureChainExtensions {
        public static bool IsSearch(this ECultureChain me) {
            // These are bit tests, so a value with both bits set counts as both Search and
            // Localization.
            return (me & ECultureChain.Search) == ECultureChain.Search;
        }

        public static bool IsLocalization(this ECultureChain me) {
            return (me & ECultureChain.Localization) == ECultureChain.Localization;
        }
    }
}
