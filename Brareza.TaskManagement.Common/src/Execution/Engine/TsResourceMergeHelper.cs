/*
 * Passes a merge request to every object in a collection or dictionary that implements
 * ITsResourceMergeHandler and warns about objects that do not. OnMerge calls each handler, logs a
 * handler's exception and continues. The GetMergeHandlers variants first gather the handlers,
 * optionally under a lock on the source. TryOnMergeValues and TryOnMergeValuesLocked feed that
 * list to OnMerge, so handlers run after any lock is released. Warnings go through
 * IsMergeUnawareWarnable, which uses a type-to-time map shared by all threads to throttle them per
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Profiling;

namespace Brareza.TaskManagement.Common.Execution.Engine {
    internal static class TsResourceMergeHelper {
		// Log a warning if a type does not implement the merge interface no more than once in 5 sec.
		static readonly Dictionary<Type, DateTime> MergeUnawareTypes = new
				Dictionary<Type, DateTime>(3);

        /// <summary>
        /// Returns at once for a null or empty collection. A verbosityLevel above 0 adds a trace
        /// summary, above 1 a profile line per handler, and above 2 a stack trace in each
        /// merge-unaware warning.
        /// </summary>
        public static void OnMerge<T>(this ITsResourceMergeRequest req, ICollection<T> source, string sourceEntityName,
                                      string logCategory, int verbosityLevel = 0) {
			if (source == null || source.Count <= 0)
                return;
            
			using (var prof = SellarixCodeProfiler.StartProfiling(logCategory, "OnMerge")) {
                if (prof != null) {
                    SellarixCodeProfiler.Attach(prof, "source", sourceEntityName);
                    SellarixCodeProfiler.AttachCountOf(prof, "count", source);
                }

                if (verbosityLevel > 0 && SellarixLog.IsTrace)
                    SellarixLog.ReportTraceWithSource(logCategory, "(merge) executing #" + source.Count + " '" +
                                                    sourceEntityName + "' merge handlers, " + req);

                // Read once and passed by reference, so after a warning is logged the loop
                // compares later items against the updated time instead of reading the clock for
                // every item.
                var now = DateTime.UtcNow;
                ITsResourceMergeHandler handler;
                foreach (var child in source) {
                    handler = child as ITsResourceMergeHandler;
                    if (handler != null) {
                        try {
                            if (verbosityLevel > 1 && SellarixLog.IsProfile) {
                                SellarixLog.ReportProfileWithSource(logCategory, "(merge) executing merge handler for '" + sourceEntityName + "': " + handler +
                                                                ", type=" + handler.GetType());
                            }

                            handler.OnMerge(req);
                        }
                        catch (Exception ex) {
                            // A failing handler is logged and the loop moves on, so one handler
                            // cannot stop the rest from merging.
                            string msg = "Failed to handle merge for '" + sourceEntityName + "': " + handler +
                                         ", type=" + handler.GetType();
                            SellarixLog.ReportException(ex, msg, ex);
                        }
                    }
                    else {
			            WarnMergeUnaware(child, sourceEntityName, logCategory, verbosityLevel, ref now);
                    }
                }
            }
        }

        internal static void WarnMergeUnaware<T>(T child, string sourceEntityName,
                                                 string logCategory, int verbosityLevel) {
            var now = DateTime.UtcNow;
            WarnMergeUnaware(child, sourceEntityName, logCategory, verbosityLevel, ref now);
        }

        private static void WarnMergeUnaware<T>(T child, string sourceEntityName, string logCategory,
                                                int verbosityLevel, ref DateTime now) {
            var typeToWarn = IsMergeUnawareWarnable(child, ref now);
            if (typeToWarn != null) {
                SellarixLog.ReportWarningWithSource(logCategory, "(merge) '" + sourceEntityName + "' of type '" + typeToWarn
                                                + "' does not implement ITsResourceMergeHandler" +
                                                (verbosityLevel > 2 ? Environment.StackTrace : null));
            }
        }
        
		/// <summary>
		/// Returns the child's type when a warning should be logged, and null when the same type
		/// was warned about 5 seconds ago or less. The check and the update share one lock, so two
		/// threads cannot both log the first warning for a type. Example: a type last warned at 0 s
		/// is suppressed at 4 s and logged again at 6 s, and the new time is stored and returned
		/// through now.
		/// </summary>
		private static Type IsMergeUnawareWarnable<T>(T child, ref DateTime now) {
            var childType = child.GetType();
            lock (MergeUnawareTypes) {
                DateTime last;
                if (MergeUnawareTypes.TryGetValue(childType, out last)) {
                    if ((now - last).TotalSeconds > 5.0) {
                        // if the same type was logged 5 sec. ago - then don't log it
                        MergeUnawareTypes[childType] = now = DateTime.UtcNow;
                    } else
                        return null;
                } else
                    MergeUnawareTypes[childType] = now = DateTime.UtcNow;
            }

            return childType;
        }

        /// <summary>
        /// Returns null, not an empty list, when the source is empty or holds no handlers. The lock
        /// is on the collection object itself, so it only excludes writers that lock the same
        /// object, and the count check before it runs unlocked.
        /// </summary>
        internal static ICollection<ITsResourceMergeHandler> GetMergeHandlersLocked<T>(this ICollection<T> source,
                                     string sourceEntityName, string logCategory, int verbosityLevel) {
            if (source == null || source.Count <= 0)
                return null;

            lock (source) {
		        return GetMergeHandlers(source, sourceEntityName, logCategory, verbosityLevel);
            }
        }

        internal static ICollection<ITsResourceMergeHandler> GetMergeHandlersFromValues<T, TK>(
            this IDictionary<T, TK> source, string sourceEntityName, string logCategory, int verbosityLevel) {
            if (source != null && source.Count > 0)
                return GetMergeHandlers(source.Values, sourceEntityName, logCategory, verbosityLevel);

            return null;
        }

        internal static ICollection<ITsResourceMergeHandler> GetMergeHandlersFromValuesLocked<T, TK>(
            this IDictionary<T, TK> source, string sourceEntityName, string logCategory, int verbosityLevel) {
            if (source == null || source.Count <= 0)
                return null;

            // The lock is held only while handlers are gathered; their OnMerge calls happen later,
            // outside it.
            lock (source)
                return GetMergeHandlers(source.Values, sourceEntityName, logCategory, verbosityLevel);
        }

        private static ICollection<ITsResourceMergeHandler> GetMergeHandlers<T>(this ICollection<T> source,
                                     string sourceEntityName, string logCategory, int verbosityLevel) {
            if (source == null || source.Count <= 0)
                return null;

            var now = DateTime.UtcNow;
            List<ITsResourceMergeHandler> mergeHandlers = null;
            ITsResourceMergeHandler mergeHandler;
            foreach (var child in source) {
                mergeHandler = child as ITsResourceMergeHandler;
                if (mergeHandler != null) {
                    // Created lazily, so a source with no handlers allocates nothing.
                    if (mergeHandlers == null)
                        mergeHandlers = new List<ITsResourceMergeHandler>(3);

                    mergeHandlers.Add(mergeHandler);
                } else {
			        WarnMergeUnaware(child, sourceEntityName, logCategory, verbosityLevel, ref now);
                }
            }

            return mergeHandlers;
        }

        /// <summary>
        /// Returns true only when the instance is a handler and its OnMerge ran; unlike OnMerge, an
        /// exception from the handler propagates to the caller.
        /// </summary>
        internal static bool TryOnMerge<T>(this ITsResourceMergeRequest req, T instance,
                                           string sourceEntityName, string logCategory, int verbosityLevel) {
            if (instance == null) return false;

            var handler = instance as ITsResourceMergeHandler;
            if (handler != null) {
                handler.OnMerge(req);
                return true;
            }

            WarnMergeUnaware(instance, sourceEntityName, logCategory, verbosityLevel);
            return false;
        }

        internal static void TryOnMergeValues<T, TK>(this ITsResourceMergeRequest req, IDictionary<T, TK> instance,
                                           string sourceEntityName, string logCategory, int verbosityLevel) {
            // Merge-unaware values are warned about while the handlers are gathered, so OnMerge
            // receives only handlers; a null list from an empty dictionary makes OnMerge return at
            // once.
            var handlers = GetMergeHandlersFromValues(instance, sourceEntityName, logCategory, verbosityLevel);
            OnMerge(req, handlers, sourceEntityName, logCategory, verbosityLevel);
        }

        internal static void TryOnMergeValuesLocked<T, TK>(this ITsResourceMergeRequest req, IDictionary<T, TK> instance,
                                           string sourceEntityName, string logCategory, int verbosityLevel) {
            var handlers = GetMergeHandlersFromValuesLocked(instance, sourceEntityName, logCategory, verbosityLevel);
            OnMerge(req, handlers, sourceEntityName, logCategory, verbosityLevel);
        }
    }
}
