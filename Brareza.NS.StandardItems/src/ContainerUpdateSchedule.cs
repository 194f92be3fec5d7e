/*
 * Runs a fixed three-step container refresh: filter collections first, then group collections,
 * then resource targets, with each step loading a schedule item by a fixed Guid and passing the
 * identifier to its OnSchedule. Mode chooses between the delta set and the complete set of steps.
 * Each step runs inside profiling, a database deadlock retry and its own exception handler, so a
 * failed step is logged and the steps after it still run. Mode is the only state the class adds,
 * and OnToXml and OnFromXml save and load it.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Scheduling;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.StandardItems
{
	[Serializable]
	[Guid("C9CCCB03-3366-4f46-931F-A1DD0B7BC465")]
	public class ContainerUpdateSchedule : Item, IItemScheduling
	{
		/// <summary>
		/// Values are stored by name in the "mode" XML element and read back with Enum.Parse, so
		/// renaming a member makes stored items with the old name fail to load.
		/// </summary>
		public enum UpdateMode
		{
			Delta,
			Complete
		}

        /// <summary>
        /// Stays Delta when the loaded XML has no "mode" element.
        /// </summary>
        protected UpdateMode m_mode = UpdateMode.Delta;

		public  ContainerUpdateSchedule()
		{
		}

        /// <summary>
        /// Gets or sets the Update mode used (Complete or Delta)
        /// </summary>
        public virtual UpdateMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public override void  OnSchedule(string identifier)
        {
            // Locks on the shared Type object, so within the process only one OnSchedule body of
            // any instance runs at a time. A second call blocks until all three steps of the first
            // call have finished.
            lock(typeof(ContainerUpdateSchedule))
            {
                // A Mode value outside the two named members, for example one produced by a cast,
                // matches no case and the call does nothing.
                switch (Mode)
                {
                    case UpdateMode.Delta :
                        RunDeltaUpdate(identifier);
                        break;
                    case UpdateMode.Complete :
				        RunCompleteUpdate(identifier);
                        break;

                }
            }
        }

        /// <summary>
        /// Runs the Delta Updates
        /// </summary>
        protected virtual void RunDeltaUpdate(string  identifier)
        {
            // The order is fixed: filter, then group, then target. Each step catches its own
            // exceptions, so a failed filter step still lets the group and target steps run.
            using(CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunDeltaUpdate"))
            {
                RunFilterDeltaUpdate(identifier);
                RunGroupDeltaUpdate(identifier);
                RunTargetDeltaUpdate(identifier);
            }
        }

        /// <summary>
        /// Runs the Filter Delta Update
        /// </summary>
        protected virtual void RunFilterDeltaUpdate(string  identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunFilterDeltaUpdate"))
            {
                try
                {
                    // The lambda runs again on a deadlock, up to Core.DBDeadlockMaxRetries times,
                    // and the schedule item is fetched again on each attempt.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        // Load the filter update schedule
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<DeltaCollectionUpdateSchedule>(new Guid("{EA126D92-22A9-489b-A603-BD572EF5CCB8}"));
                        // If no item exists for that Guid, the step is skipped and nothing is
                        // logged.
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Exceptions that get past the retry wrapper, including one left after the
                    // last retry, are logged here and not rethrown, so OnSchedule does not fail
                    // because of this step.
                    EventLog.ReportException("Failed to run the Filter Delta Update", ex);
                }
            }
        }

        /// <summary>
        /// Runs the Group Delta Update
        /// </summary>
        protected virtual void RunGroupDeltaUpdate(string identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunGroupDeltaUpdate"))
            {
                try
                {
                    // The group step runs after the filter step has finished or failed, so it sees
                    // whatever state the filter step managed to commit.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        //Load the Group update schedule
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<SystemScopeCollectionUpdateSchedule>(new Guid("{EBE627E7-2B19-4e8a-832B-2A4BAC576A20}"));
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to run the Group Delta Update", ex);
                }
            }
        }


        /// <summary>
        /// Run the Target Delta Update
        /// </summary>
        protected virtual void RunTargetDeltaUpdate(string identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunTargetDeltaUpdate"))
            {
                try
                {
                    // The target step comes last, after the filter and group steps.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<ResourceTargetDeltaUpdateSchedule>(new Guid("{D3A15420-415E-4ea8-8EE3-C522262ABF7C}"));
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to run the Target Delta Update", ex);
                       
                }
            }
        }

        /// <summary>
        /// Run the Complete Updates
        /// </summary>
        protected virtual void RunCompleteUpdate(string  identifier)
        {
            // Uses the same filter, group, target order and per-step error handling as the delta
            // path.
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunCompleteUpdate"))
            {
                RunFilterCompleteUpdate(identifier);
                RunGroupCompleteUpdate(identifier);
                RunTargetCompleteUpdate(identifier);
            }
        }

        
        /// <summary>
        /// Run the Filter Complete Update
        /// </summary>
        protected virtual void RunFilterCompleteUpdate(string  identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunFilterCompleteUpdate"))
            {
                try
                {
                    // Unlike the delta filter step, this step loads an
                    // AlwaysRefreshCollectionUpdateSchedule under a different fixed Guid.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        // Load the filter update schedule
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<AlwaysRefreshCollectionUpdateSchedule>(new Guid("7838FF56-A02B-465e-9C32-0307E32F0A47"));
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to run the Filter Complete Update", ex);
                }
            }
        }

        /// <summary>
        /// Run the Group Complete Update
        /// </summary>
        protected virtual void RunGroupCompleteUpdate(string  identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunGroupCompleteUpdate"))
            {
                try
                {
                    // Runs after the complete filter step under the same deadlock retry and
                    // logging.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        // Load the Group update schedule
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<SystemScopeCollectionUpdateSchedule>(new Guid("{EBE627E7-2B19-4e8a-832B-2A4BAC576A20}"));
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
            catch (Exception ex)
                {
                EventLog.ReportException("Failed to run the Group Complete Update", ex);
                }
            }
        }

        /// <summary>
        /// Run the Target Complete Update
        /// </summary>
        protected virtual void RunTargetCompleteUpdate(string  identifier)
        {
            using (CodeProfiler.StartProfiling("ContainerUpdateSchedule", "RunTargetCompleteUpdate"))
            {
                try
                {
                    // Third and last complete step, run after the filter and group steps.
                    DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, (ctx) =>
                    {
                        IItemScheduling collectionUpdateSchedule = Item.GetItem<ResourceTargetDeltaUpdateSchedule>(new Guid("{D3A15420-415E-4ea8-8EE3-C522262ABF7C}"));
                        if (null != collectionUpdateSchedule)
                        {
                            collectionUpdateSchedule.OnSchedule(identifier);
                        }
                    });
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to run the Target Complete Update", ex);
                }
            }
        }

        // Stores the current settings in the given node
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
            // Writes the mode by name, for example "<mode>Complete</mode>", before the base item
            // data.
            xmlBuilder.WriteElementString("mode", Mode.ToString());
			base.OnToXml(xmlBuilder);
		}
		
		// Sets state from the XML-data passed in.
		protected override void OnFromXml(XmlNode itemNode)
		{
            XmlNode modeNode = itemNode.SelectSingleNode("mode");
            if (modeNode != null)
            {
                // Enum.Parse here is case-sensitive. Text that names no member throws
                // ArgumentException, which leaves OnFromXml before base.OnFromXml below has run.
                Mode = (UpdateMode) Enum.Parse(typeof(UpdateMode), modeNode.InnerText);
            }

			base.OnFromXml(itemNode);
		}


    }
}
