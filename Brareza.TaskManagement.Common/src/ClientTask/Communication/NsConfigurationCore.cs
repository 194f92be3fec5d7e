/*
 * Reads notification server configuration through reflection, so this assembly works whether or
 * not that type can be loaded.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Constructs;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class NsConfigurationCore
    {
        private static readonly NsReflectedType NsType = new NsReflectedType("Brareza.NS.Configuration.Core, Brareza");
        private static readonly NsReflectedMember NsResourceGuidProperty = new NsReflectedMember(NsType, "NSResourceGuid", MemberTypes.Property, BindingFlags.Public | BindingFlags.Static);

        public static bool IsBound
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                // Only tests whether the reflected type resolves; it reads no value.
                return NsType.Bind(false) != null;
            }
        }
        public static Guid NSResourceGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                // Invokes the public static NSResourceGuid property with an empty argument list;
                // unlike IsBound, this passes true to the accessor.
                return NsResourceGuidProperty.GetProperty<Guid>(true, new object[0]);
            }
        }
    }
}
