/*
 * Calls two static methods of a server type through reflection: one returns a resource's key as a
 * base64 string that is decoded to bytes, the other passes a resource Guid, data and a flag and
 * returns the result bytes. Both use members built once in shared static fields.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Constructs;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    /// <summary>
    /// Late-bound wrappers for the server's agent data protection methods.
    /// </summary>
    internal static class NsAgentDataProtection
    {
        /// <summary>
        /// The type is named by an assembly-qualified string, so it is resolved at run time rather
        /// than at compile time.
        /// </summary>
        private static readonly NsReflectedType NsType =
            new NsReflectedType("Brareza.NS.AgentManagement.AgentDataProtection, Brareza");
        private static readonly NsReflectedMember NsGetResourceEncryptionKey = new NsReflectedMember(NsType, "GetResourceEncryptionKey", MemberTypes.Method, BindingFlags.Public | BindingFlags.Static);
        private static readonly NsReflectedMember NsEncryptPolicyContent = new NsReflectedMember(NsType, "EncryptPolicyContent", MemberTypes.Method, BindingFlags.Public | BindingFlags.Static);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] GetResourceEncryptionKey(Guid resourceGuid)
        {
            // The server returns the key as a base64 string; FromBase64String throws on a
            // malformed one.
            var key = NsGetResourceEncryptionKey.CallMethod<string>(true, new object[] { resourceGuid });
            return Convert.FromBase64String(key);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] EncryptPolicyContent(Guid resGuid, byte[] data, bool flag = false)
        {
            // The argument array's order and types must match the server method's parameter list
            // exactly.
            return NsEncryptPolicyContent.CallMethod<byte[]>(true, new object[] { resGuid, data, flag });
        }
    }
}
