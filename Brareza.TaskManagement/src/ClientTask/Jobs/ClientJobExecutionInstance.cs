/*
 * Tracks one run of a client job and reports its status. While the run is going, a notification
 * event for a job takes priority in Progress; otherwise progress shows child-instance counts, or
 * falls back to the base text. A private lookup maps the three known notification event types to
 * localized strings, and GetLocalizedTextForEvent uses it before falling back to the base class.
 */
using System;
using System.Text;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.Common;
using System.Runtime.CompilerServices;
using Brareza.TaskManagement.UI.TaskControls;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
	/// <summary>
	/// Summary description for ClientJobExecutionInstance.
	/// </summary>
	public class ClientJobExecutionInstance : ClientTaskExecutionInstance
	{
		public override Brareza.TaskManagement.Common.TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl
		{
			get
			{
				return new Brareza.TaskManagement.Common.TaskInstanceDetailControlClassGuid(typeof(ServerJobStatusControl).GUID);
			}
		}

		public override string Progress
		{
			get
			{
                // Only event types with the "ClientJobNotification" prefix are shown here; an
                // unmatched one with that prefix shows the generic unknown text.
                if (this.InstanceStatus == Brareza.TaskManagement.Common.TaskInstanceStatus.Running
                    && this.m_lastEventType.StartsWith("ClientJobNotification"))
                {
                    return GetLocalizedEventDescription(this.m_lastEventType, true);
                }
				if( this.ChildInstancesTotal > 0 )
				{
					return this.GetChildInstancesCountsStatusText(true, true);
				}
				else
				{
					return base.Progress;
				}
			}
		}

		protected override bool HasChildInstances
		{
			get
			{
				// Always true, since a job run is made up of child task runs.
				return true;
			}
		}

		/// <summary>
		/// Returns the localized text description for each event type
		/// </summary>
		/// <param name="eventType"></param>
		protected override string GetLocalizedTextForEvent(string eventType)
		{
            string localizedDescription = GetLocalizedEventDescription(eventType);
            // A null result, meaning the event is not one of the three notification types, hands
            // the event to the base class.
            if (string.IsNullOrEmpty(localizedDescription))
            {
                return base.GetLocalizedTextForEvent(eventType);
            }
            else
            {
                return localizedDescription;
            }

		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        private static string GetLocalizedEventDescription(string eventType, bool returnUnknown = false)
        {
            switch (eventType)
            {
                case "ClientJobNotificationSentEvent":
                    return Resources.GetString("NotificationSent");
                case "ClientJobNotificationUserDeferredEvent":
                    return Resources.GetString("NotificationUserDeferred");
                case "ClientJobNotificationAutoDeferredEvent":
                    return Resources.GetString("NotificationAutoDeferred");
                default:
                    break;
            }

            // With returnUnknown set, an unrecognized type gets the generic NotificationUnknown
            // text instead of null.
            if (returnUnknown)
            {
                return Resources.GetString("NotificationUnknown");
            }
            else
            {
                return null;
            }

        }
    }
}
