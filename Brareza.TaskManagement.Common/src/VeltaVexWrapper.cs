/*
 * Reads agent properties through a COM class created from a fixed CLSID on the local machine,
 * invoking a named property by late binding. Each call creates a fresh COM instance. The
 * registration-status read falls back to the legacy state when anything in the lookup throws.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Brareza.TaskManagement.Common
{
    internal static class VeltaVexWrapper
    {
        private static readonly Guid VeltaVexCLSID = new Guid("06FA962D-B817-4349-8219-93F97AB359D0");

        private const string NamePropertyAgentPolicies = "AgentPolicies";

        private const string NamePropertyClientRegistrationStatus = "ClientRegistrationStatus";

        private static readonly object[] PropertyAgentPoliciesParams = new object[] { "Brareza.CTServerAgent" };

        internal static string GetCTServerAgentPolicies()
        {
            return (string)InvokeMember(NamePropertyAgentPolicies, BindingFlags.GetProperty, PropertyAgentPoliciesParams);
        }

        // Returns agent status. If error - it must be a legacy client
        internal static int GetAgentCurrentState()
        {
            try
            {
                return (int)InvokeMember(NamePropertyClientRegistrationStatus, BindingFlags.GetProperty, null);
            }
            catch
            {
                // Exception is thrown if agent does not have this property, assumed that agent is a legacy one.
                return (int)VeltaVexState.Legacy;
            }
        }

        /// <summary>
        /// GetTypeFromCLSID is called with throwOnError set to true, so a failed lookup throws
        /// here. GetAgentCurrentState turns that into the legacy result, while
        /// GetCTServerAgentPolicies lets it propagate.
        /// </summary>
        private static object InvokeMember(string name, BindingFlags invokeAttrs, object[] param)
        {
            Type type = Type.GetTypeFromCLSID(VeltaVexCLSID, Environment.MachineName, true);

            object obj = Activator.CreateInstance(type);
            Debug.Assert(obj != null);
            return type.InvokeMember(name, invokeAttrs, null, obj, param);
        }
    }
}
