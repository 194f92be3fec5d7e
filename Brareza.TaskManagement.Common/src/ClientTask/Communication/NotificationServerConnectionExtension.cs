/*
 * Extension methods on INotificationServerConnection that choose between two paths based on
 * NsLocal.IsLocal. When the notification server type cannot be bound in this process, they use the
 * agent's default storage. Otherwise they call the server's own data protection under its
 * application identity. The connection argument itself is never read; it only scopes the methods.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using Alvovio.NSAgent;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class NotificationServerConnectionExtension
    {
        private static AgentStorage Storage
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return AgentStorage.DefaultStorage; }
        }

        private static bool IsLocal
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return NsLocal.IsLocal; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static System.IDisposable ImpersonateNsAppIdentity(this INotificationServerConnection me)
        {
            // Returning null is usable in a using statement, so callers need no locality check of
            // their own.
            if (!IsLocal)
            {
                return null;
            }
            return NsUtilitiesImpersonate.ImpersonateAsSvc();
        }

        internal static byte[] GetCurrentResourceEncryptionKey(this INotificationServerConnection me)
        {
            if (!IsLocal)
            {
                return Storage.GetEncryptionKey(0);
            }
            // No log action is passed, so switching identity here is silent.
            return NsIdentityContext.EnsureExecutedAsNsAppIdentity(
                () =>
                {
                    var resourceGuid = NsConfigurationCore.NSResourceGuid;
                    var protectionKey = NsAgentDataProtection.GetResourceEncryptionKey(resourceGuid);
                    return protectionKey;
                },
                null
            );
        }
        internal static byte[] EncryptData(this INotificationServerConnection me, System.Guid resGuid, byte[] data, byte[] key)
        {
            // The remote branch encrypts with the supplied key and ignores resGuid; the local
            // branch encrypts per resource GUID and ignores key.
            if (!IsLocal)
            {
                return Storage.EncryptData(data, 0, key);
            }
            return NsIdentityContext.EnsureExecutedAsNsAppIdentity<System.Guid, byte[], byte[]>(
                (rg, d) => NsAgentDataProtection.EncryptPolicyContent(rg, d),
                resGuid,
                data,
                Loggers.ExecuteNsAppIdentityLogAction
            );
        }
    }
}
