/*
 * Defines a set of Windows performance counters, recreates their category and keeps one writable
 * counter per counter name, or per name and instance, in the dictionary it extends. Callers add
 * definitions with AddCounter or AddAverageCounter and then call Create. Create deletes any
 * existing category of that name, creates it from the collected definitions and opens each counter
 * at zero. Close and Dispose empty the dictionary and dispose the counters.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using PerformanceCounter = System.Diagnostics.PerformanceCounter;

namespace Brareza.TaskManagement.Common.Execution.Engine {
    class TaskPerformanceCounterGroup : Dictionary<string, PerformanceCounter>, System.IDisposable {
        private readonly string[] _instanceNames;
        private readonly string _categoryName = string.Empty;
        /// <summary>
        /// The definitions are passed to PerformanceCounterCategory.Create, so every Add call must
        /// happen before Create.
        /// </summary>
        private readonly CounterCreationDataCollection _ccdc = new CounterCreationDataCollection();

        internal TaskPerformanceCounterGroup(string categoryName, string[] instanceNames) {
            _categoryName = categoryName;
            _instanceNames = instanceNames;
        }

        internal void AddCounter(string name, string help, PerformanceCounterType type) {
            _ccdc.Add(new CounterCreationData(name, help, type));
        }

        /// <summary>
        /// The AverageBase counter is added right after its averaging counter, because Windows
        /// requires the base to follow it directly; its name is the counter name prefixed with
        /// "BASE ".
        /// </summary>
        internal void AddAverageCounter(string name, string help, PerformanceCounterType type) {
            _ccdc.Add(new CounterCreationData(name, help, type));

            _ccdc.Add(new CounterCreationData(string.Format("BASE {0}", name),
                                              help, PerformanceCounterType.AverageBase));
        }

        internal void Create(string categoryHelp) {
            // Deleting first lets the category be recreated with the current definitions even when
            // an older one exists.
            if (PerformanceCounterCategory.Exists(_categoryName)) {
                PerformanceCounterCategory.Delete(_categoryName);
            }

            // Create new category
            // - prepare for default and multit-instance counter
            PerformanceCounterCategoryType counterCategory = PerformanceCounterCategoryType.SingleInstance;
            // A null instance list makes a single-instance category; any array, even an empty one,
            // makes it multi-instance, and an empty array then opens no counters.
            if (_instanceNames != null) {
                counterCategory = PerformanceCounterCategoryType.MultiInstance;
            }

            PerformanceCounterCategory.Create(_categoryName, categoryHelp, counterCategory, _ccdc);

            // - Blow away shared memory used by performance counters
            // Required for accurate debugging of expected counter behavior
            PerformanceCounter.CloseSharedResources();

            // - fill out the list
            foreach (CounterCreationData counterData in _ccdc) {
                if (PerformanceCounterCategoryType.MultiInstance == counterCategory) {
                    foreach (string instanceName in _instanceNames) {
                        PerformanceCounter counter = new PerformanceCounter(
                            _categoryName, counterData.CounterName, instanceName, false);
                        // Keys take the form "counter.instance", e.g. counter Requests with
                        // instance worker1 is stored as Requests.worker1; base counters get
                        // entries too.
                        this[string.Format("{0}.{1}", counterData.CounterName, instanceName)] = counter;
                        counter.RawValue = 0;
                    }
                } else {
                    PerformanceCounter counter = new PerformanceCounter(_categoryName, counterData.CounterName, false);
                    this[counterData.CounterName] = counter;
                    counter.RawValue = 0;
                }
            }
        }

        internal void Close() {
            if (Count <= 0) {
                return;
            }
            try {
                // Copying the values and clearing before disposing leaves the dictionary empty
                // even if a disposal fails, and any exception is swallowed; a second call returns
                // at the Count check.
                var counters = Values.ToList();
                Clear();
                
                if (SellarixLog.IsProfile) {
                    SellarixLog.ReportProfileWithSource(_categoryName, "Closing performance counters: " + counters.Count +
                        SellarixPerformance.ShutdownSuffix);
                }

                for (int counterNumber = 0; counterNumber < counters.Count; ++counterNumber) {
                    var counter = counters[counterNumber];
                    SafeOps.SafeDispose(ref counter);
                }
            } catch {}
        }

        protected virtual void Dispose(bool disposing) {
            Close();
        }

        public void Dispose() {
            Dispose(true);
        }
    }
}
