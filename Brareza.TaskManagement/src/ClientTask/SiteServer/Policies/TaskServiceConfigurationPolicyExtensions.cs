/*
 * Extension methods on the task service configuration policy: Parse copies the policy's Config
 * values into a new TaskServerConfiguration, and the other two hand straight off to static methods
 * of the policy class. Each checks its receiver for null itself, because an extension method can
 * be called on a null reference without the runtime stopping it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brareza.DotNetLib;
using Brareza.NS.ContextManagement;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.DotNetLib.Logging;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.ClientTask.SiteServer.Policies
{
	internal static class TaskServiceConfigurationPolicyExtensions
	{
		internal static TaskServerConfiguration Parse(this TaskServiceConfigurationPolicy me)
		{
		    if (me == null)
		        throw new ArgumentNullException("me");

			// The nested initializers have no new, so they set properties on sub-objects that the
			// TaskServerConfiguration constructor has already created; a null sub-object or a null
			// Config throws NullReferenceException. CheckForWorkIntervalSec divides the
			// millisecond update interval by 1000. With integer values the remainder is dropped,
			// so 2500 gives 2 and anything under 1000 gives 0. The tickle interval is copied in
			// milliseconds unchanged.
			return new TaskServerConfiguration
               {
                   ClientTaskServerConfiguration =
                       {
                           TickleServerTcpPort = me.Config.ServerToNSTicklePort, 
                           ClientTickleTcpPort = me.Config.ClientToServerTicklePort, 
                           ClientInactivityTimeoutMin = me.Config.ClientInactivityTimeoutMin,
                           TsWebSite = me.Config.TsWebSite,
                           TsPreferredHostname = me.Config.TsPreferredHostname,
                           TickleIntervalMSec = me.Config.MinIntervalBetweenTickleMSec,
                           MaxComputers = me.Config.MaxComputers,
						   AllowExceedMaxComputersIfLastResort = me.Config.AllowExceedMaxComputersIfLastResort,
						   LimitMaxClientsCountStrictly = me.Config.LimitMaxClientsCountStrictly,
						   SendIntermediateEvents = me.Config.SendIntermediateStatusEvents
                       },
                   TaskExecutionEngineConfiguration =
                       {
                           CheckForWorkIntervalSec = me.Config.TaskUpdateIntervalMSec / 1000, 
                           CacheReleaseSec = me.Config.CacheReleaseSec,
                           CleanupIntervalSec = me.Config.CleanupIntervalSec,
                           MaxTaskInstanceRequests = me.Config.MaxTaskInstanceRequests,
                           MaxTaskInstanceRequestQuery = me.Config.MaxTaskInstanceRequestQuery,
                           MaxThreads = me.Config.MaxThreads,
                           MaxTerminatingTaskThreads = me.Config.MaxTerminatingTaskThreads,
                           MaxServerTaskThreads = me.Config.MaxServerTaskThreads,
                           MaxClientTaskThreads = me.Config.MaxClientTaskThreads
                       },
                   RemoteClientTaskManagerConfiguration =
                       {
                           MaxTaskInstancesPerMachine = me.Config.MaxTaskInstancesPerMachine
                       }
               };
		}

		/// <summary>
		/// Updates all task server websites as per the policy
		/// </summary>
        /// <param name="me"></param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static void UpdateTaskServersWebSite( this TaskServiceConfigurationPolicy me )
		{
            if (me == null)
                throw new ArgumentNullException("me");

			// Only the null check is added here; the static method receives the policy as its
			// argument.
			TaskServiceConfigurationPolicy.UpdateTaskServersWebSite( me );
		}

		/// <summary>
		/// Checks if the provided TaskServerGuid is targeted by this policy
		/// </summary>
		/// <param name="tsGuid"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static bool IsPolicyTargetedToTaskServer( this TaskServiceConfigurationPolicy me, Guid tsGuid )
		{
            if (me == null)
                throw new ArgumentNullException("me");

            // Delegates to the static check with this policy and the task server GUID, and returns
            // its answer unchanged.
            return TaskServiceConfigurationPolicy.IsPolicyTargetedToTaskServer(me, tsGuid);
		}
	}
}
