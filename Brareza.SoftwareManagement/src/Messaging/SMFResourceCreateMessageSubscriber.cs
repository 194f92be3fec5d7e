/*
 * Queues newly added software resources for name normalization on a background thread. The
 * subscriber forwards the GUID of each ResourceAddedMessage of the four handled resource types to
 * a lazily built singleton. The singleton appends it to a locked list, starts a worker thread when
 * none is running, and signals an event. The worker drains the list in batches, fetches names for
 * each batch in one data call, and passes each row either to the KnownAs container for its type
 * or, for operating systems, to a discovery-name update. After five seconds with nothing queued
 * the worker clears its thread field and exits, so the next add starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using Brareza.Diagnostics.Logging;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.Messaging
{
    [Guid("e2f68871-b655-4874-b56a-f1f46b6a6c9c")]
    public class SMFResourceCreateMessageSubscriber : NSMessageSubscriber
    {
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        public override void OnNSMessage(INSMessage message)
        {
            try
            {
                // Other message types are ignored, and any exception, including one raised while
                // building the singleton, is reduced to a warning carrying only its message text.
                var resourceAddedMessage = message as ResourceAddedMessage;

                if (resourceAddedMessage != null)
                {
                    if (resourceAddedMessage.ResourceTypeGuid == ResourceTypes.SoftwareComponent ||
                        resourceAddedMessage.ResourceTypeGuid == ResourceTypes.Company ||
                        resourceAddedMessage.ResourceTypeGuid == ResourceTypes.SoftwareProduct ||
                        resourceAddedMessage.ResourceTypeGuid == ResourceTypes.OperatingSystem)
                    {
                        SingletonResourceProcessor.Instance.AddToProcessQueue(resourceAddedMessage.ResourceGuid);
                    }
                }
            }
            catch (Exception e)
            {
                Brareza.NS.Logging.EventLog.ReportWarning(string.Format("Problem processing Resource create message. {0}", e.Message));
            }
        }

        private sealed class SingletonResourceProcessor : IDisposable
        {
            /// <summary>
            /// Lazy with a factory uses its default thread-safe mode, so concurrent first calls
            /// build and initialize only one instance.
            /// </summary>
            private static readonly Lazy<SingletonResourceProcessor> Lazy = new Lazy<SingletonResourceProcessor>(() =>
            {
                var instance = new SingletonResourceProcessor();
                instance.Initialize();
                return instance;
            });

            internal static SingletonResourceProcessor Instance
            {
                get { return Lazy.Value; }
            }

            /// <summary>
            /// Three containers, built once in Initialize and used by the worker thread for the
            /// matching resource types.
            /// </summary>
            private KnownAs.CompanyKnownAs m_kaCompany;
            private KnownAs.ProductKnownAs m_kaProduct;
            private KnownAs.SoftwareComponentKnownAs m_kaComponent;

            /// <summary>
            /// Pending resource GUIDs; this list is also the lock object that guards
            /// msgProcessorThread.
            /// </summary>
            private readonly List<Guid> queue = new List<Guid>(100);

            /// <summary>
            /// Auto-reset, so a Set made while the worker is busy stays signalled and the worker's
            /// next wait returns at once instead of idling.
            /// </summary>
            private readonly AutoResetEvent queueWaitHandle = new AutoResetEvent(false);

            private SingletonResourceProcessor()
            {
            }

            private void Initialize()
            {
                using (Impersonate.ImpersonateAsSvc())
                {
                    m_kaCompany = new KnownAs.CompanyKnownAs();
                    m_kaProduct = new KnownAs.ProductKnownAs();
                    m_kaComponent = new KnownAs.SoftwareComponentKnownAs();
                }
            }

            public void AddToProcessQueue(Guid guid)
            {
                // The thread field is read and written only under this lock, so concurrent adds
                // start one worker, not several.
                lock (queue)
                {
                    queue.Add(guid);

                    if (msgProcessorThread == null)
                    {
                        msgProcessorThread = new Thread(ProcessResources);
                        msgProcessorThread.IsBackground = true;
                        msgProcessorThread.Start();
                    }

                    queueWaitHandle.Set();
                }
            }

            private Thread msgProcessorThread;

            private void ProcessResources()
            {
                using (CodeProfiler cp = CodeProfiler.StartProfiling("SingletonResourceProcessor", "ProcessResources"))
                {

                    // One profiler scope and one admin database context span the worker's whole
                    // lifetime, across all of its batches.
                    using (AdminDatabaseContext.GetTopContext())
                    {
                        while (true)
                        {
                            List<Guid> inProcess = null;
                            lock (queue)
                            {
                                if (queue.Count > 0)
                                {
                                    // The list is copied and cleared under the lock, so adds are
                                    // blocked only for the copy and the batch runs outside the
                                    // lock; for example, three GUIDs queued during a batch become
                                    // the next batch of three.
                                    inProcess = new List<Guid>(queue);
                                    CodeProfiler.AttachCount(cp, "Count of processed Guids", inProcess);
                                    queue.Clear();
                                }
                            }

                            if (inProcess == null)
                            {
                                // If the event is signalled within five seconds, loop back and
                                // take the new GUIDs; on timeout, give up the thread.
                                if (queueWaitHandle.WaitOne(5000))
                                    continue;

                                lock (queue)
                                {
                                    // Cleared under the queue lock, so the next AddToProcessQueue
                                    // starts a new worker.
                                    msgProcessorThread = null;
                                    break;
                                }
                            }

                            PerformKnownAsInBatch(inProcess);
                        }
                    }
                }
            }

            private void PerformKnownAsInBatch(List<Guid> inProcess)
            {
                //getting resources and names from db
                try
                {
                    // One data call fetches the type, name and discovered name for the whole
                    // batch.
                    List<PostProcessResourceRow> resources =
                        SoftwareManagementFrameworkDAL.Instance.spSMF_GetResourcesForPostprocessing(inProcess);

                    foreach (PostProcessResourceRow pr in resources)
                    {
                        // Each row first blocks while NS is paused, then stops the batch on
                        // shutdown; GUIDs left in this batch are not requeued.
                        SoftwareManagementHelper.CheckAndWaitIfNSPaused();

                        if (Server.IsShuttingDown)
                        {
                            EventLog.ReportInfo("Resource postprocessing stopped due service shutdown.");
                            break;
                        }

                        if (pr.resourceType == ResourceTypes.SoftwareComponent)
                        {
                            SoftwareManagementHelper.ProcessSoftwareManagementKnownAs(pr.guid, pr.resourceName,
                                                                                      pr.discoveredName,
                                                                                      m_kaComponent);
                        }
                        else if (pr.resourceType == ResourceTypes.Company)
                        {
                            SoftwareManagementHelper.ProcessSoftwareManagementKnownAs(pr.guid, pr.resourceName,
                                                                                      pr.discoveredName,
                                                                                      m_kaCompany);
                        }
                        else if (pr.resourceType == ResourceTypes.SoftwareProduct)
                        {
                            SoftwareManagementHelper.ProcessSoftwareManagementKnownAs(pr.guid, pr.resourceName,
                                                                                      pr.discoveredName,
                                                                                      m_kaProduct);
                        }
                        else if (pr.resourceType == ResourceTypes.OperatingSystem)
                        {
                            // Operating systems go to UpdateResourceNameFromDiscovery rather than
                            // to a KnownAs container.
                            SoftwareManagementHelper.UpdateResourceNameFromDiscovery(pr.guid, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception ends the rest of this batch here, and the worker then goes on
                    // to its next batch.
                    EventLog.ReportException("Unexpected exception during resource normalization.", e);
                }
            }

            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only the wait handle is released; the worker thread is not stopped here.
                    queueWaitHandle.Close();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
