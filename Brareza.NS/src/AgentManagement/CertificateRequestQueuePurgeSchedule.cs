/*
 * On each scheduled run, asks the queue for the Guids of requests that have expired as of the
 * current local time and deletes each one as an item. A failure on one request is logged and does
 * not stop the rest from being deleted.
 */
using System;
using System.Collections.Generic;

using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.AgentManagement.DataAccessLayer;

namespace Brareza.NS.AgentManagement
{
    /// <summary>
    /// Scheduled item that purges expired certificate requests from the queue.
    /// </summary>
    /// 
    [Serializable]
    [System.Runtime.InteropServices.Guid("B6EB1846-E9A0-4ef8-B63B-04994BC9BA2B")]
    public class CertificateRequestQueuePurgeSchedule : Brareza.NS.ItemManagement.Item, Brareza.NS.ItemManagement.IItemScheduling
    {
        public static void CommonClonePurge()
        {
            // The cutoff is local time from DateTime.Now, not UTC.
            DateTime expirationTime = DateTime.Now;

            List<Guid> expiredCertificateRequests = DataAccessLayer<CertificateRequestQueueDal>.Instance.spCertificateRequestQueueGetExpiredRequests(expirationTime);

            foreach (Guid id in expiredCertificateRequests)
            {
                try
                {
                    Item.DeleteItem(id , ItemLoadFlags.WriteableIgnoreAll, true);
                }
                catch (Exception e)
                {
                    // A failed delete is logged with the request's Guid, and the loop moves on to
                    // the next request.
                    EventLog.ReportException("Failed to delete expired certificate request from queue: " + id, e);
                }
            }
        }

        public override void OnSchedule(string identifier)
        {
            // The profile entry is written only when profiling is on and the core verbose level is
            // above 1, while the purge runs either way.
            if (EventLog.IsProfile && Brareza.NS.Configuration.Core.CoreVerboseLevel > 1)
            {
                EventLog.ReportProfile("Schedule executed for: " + this, "CertificateRequestQueuePurgeSchedule");
            }

            CommonClonePurge();
        }
    }
}
