/*
 * Clears cached trustee membership when a message reports a changed trustee-role resource
 * association. OnNSMessage first lets the base subscriber handle every message, then drops any
 * message that is not a ResourceAssociationChangedMessage of that association type. For a matching
 * message it invalidates the cache entry of the named resource while holding a lock, then logs a
 * profile entry if message activity settings are high.
 */
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Settings;
using Brareza.Resource.AccountManagement;

namespace Brareza.NS.Security.AccountManagement
{
    [System.Runtime.InteropServices.Guid("e5e4ef4c-f0a8-410a-be1a-f6376f1d645c")]
    public class SecurityResouceMessageSubscriber : NSMessageSubscriber
    {
        /// <summary>
        /// Static, so every subscriber instance shares one lock and their cache invalidations never
        /// overlap.
        /// </summary>
        private static readonly object SyncRoot = new object();

        public SecurityResouceMessageSubscriber()
        {
        }

        /// <summary>
        /// виконує обробку поруч з надісланими повідомленнями у NS.
        /// </summary>
        /// <overloads>
        /// виконує обробку поруч з повідомленнями.
        /// </overloads>
        /// <param name="message">повідомлення яке опрацьовується.</param>
        public override void OnNSMessage(INSMessage message)
        {
            // The base handler runs for every message, including those ignored below.
            base.OnNSMessage(message);
            var m = message as ResourceAssociationChangedMessage;
            if (m == null)
                return;
            if (m.AssociationTypeGuid != TrusteeResource.TrusteeRoleResourceAssociationGuid)
                return;
            bool flag = false;
            // Monitor.Enter with a ref flag sets the flag only once the lock is held, so the
            // finally block releases only a lock that was taken, as a lock statement would.
            try
            {
                System.Threading.Monitor.Enter(SyncRoot, ref flag);
                TrusteeMembershipCache.Invalidate(m.ResourceGuid);
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(SyncRoot);
            }
            // Logging runs after the lock is released, so it does not keep other invalidations
            // waiting.
            if (NsMessageActivitySettings.High)
                EventLog.ReportProfile(string.Concat(
                    "SecurityResouceMessageSubscriber::OnNSMessage - received resource association change message for resource, ResourceGuid=",
                    m.ResourceGuid),
                    "SecurityResouceMessageSubscriber");
        }
    }
}
