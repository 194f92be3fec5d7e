/*
 * A schedulable item that repairs package resources reported as wrongly configured and then
 * deletes temporary package resources; both lists come from stored procedures in
 * SoftwareManagementFrameworkDAL. OnSchedule skips all work while the server is paused, whereas
 * ExecuteTask runs it unconditionally and returns null. Stop sets a flag that both loops check
 * before each item, and the deletion pass runs only when the repair pass returns true.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// Task which does removing internal packages from the system
    /// </summary>
    [Serializable]
    [Guid("E5874EE7-E293-4e1f-A772-AE1DB3B0E1EF")]
    public class RemoveInternalPackageTask : Item, IItemScheduling, IItemTask
    {
        #region Member Variables

        /// <summary>
        /// Set by Stop and cleared at the start of each pass, so it only affects a pass that is
        /// running when Stop is called.
        /// </summary>
        private bool m_bStop;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public RemoveInternalPackageTask()
        {
        }

        #endregion

        #region OnSchedule method

        /// <summary>
        /// perform the task on agent
        /// </summary>
        /// <param name="identifier">Scheule Id</param>
        public override void OnSchedule( string identifier )
        {
            if (!Server.IsPaused)
            {
                // If the repair pass was stopped, it returns false and the short-circuit skips
                // deletion.
                if (FixWrongConfiguredSoftwarePackages()) RemoveInternalPackages();
            }
            else
    		{
				EventLog.ReportVerbose( "RemoveInternalPackageTask: will not run this time because Server is paused. Internal package cleanup will run at next scheduled time then." );
			}
        }

        public object ExecuteTask(Hashtable args, ItemTaskState state)
        {
            if (FixWrongConfiguredSoftwarePackages()) RemoveInternalPackages();
            return null;
        }

        public bool IsStoppable
        {
            get { return true; }
        }

        public void Stop()
        {
            m_bStop = true;
        }

        #endregion

        #region RemoveInternalPackages method

        protected virtual void RemoveInternalPackages()
        {
            m_bStop = false;
            GuidCollection collection = DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.spGetTemporaryPackageResources();
            foreach (Guid guid in collection)
        {
                // Checked before each deletion; items deleted before the stop request stay
                // deleted.
                if (m_bStop) return; //this task must stop immediately when requested

                // A failed deletion is logged as a warning and the loop moves on to the next guid.
                try
                {
                    Item.DeleteItem(guid);
                }
                catch (Exception e)
               {
                    EventLog.ReportWarning(string.Format("RemoveInternalPackageTask: Unable to delete temporary SoftwarePackageResource {0} with error '{1}'", guid, e.Message));
                    //do not mark for retry
                }
            }
        }

        /// <summary>
        /// Returns false only when stopped mid-loop. It returns true for a null or empty list, and
        /// also after processing every item, including items whose update failed.
        /// </summary>
        protected virtual bool FixWrongConfiguredSoftwarePackages()
        {
            m_bStop = false;
            GuidCollection collection = DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.spGetWrongConfiguredPackageResources();
            if (null != collection && collection.Count > 0)
            {
                System.Collections.Generic.IList<SoftwarePackageResource> resources = Item.GetItems<SoftwarePackageResource>(collection, ItemLoadFlags.WriteableIgnoreAll);
                foreach (SoftwarePackageResource resource in resources)
                {
                    if (m_bStop) return false;

                    try
                {
                        // Only UNC packages with a null or empty location are changed to the Empty
                        // source type and saved; all other packages are logged as unexpected and
                        // left unchanged.
                        if (resource.SourceType == SoftwarePackageResource.SourceTypes.Unc && string.IsNullOrEmpty(resource.Location))
                    {
                            EventLog.ReportInfo(string.Format("RemoveInternalPackageTask: Supposedly found an orphan and wrong configured SoftwarePackageResource {0} " 
                                + "Source type: '{1}', Location: '{2}' . Since location is empty, source type will be set from 'UNC' to 'Empty' ", resource.Guid, resource.SourceType, resource.Location));
                            resource.SourceType = SoftwarePackageResource.SourceTypes.Empty;
                            resource.Save();
						}
						else
						{
                            EventLog.ReportWarning(string.Format("RemoveInternalPackageTask: Unexpected state of SoftwarePackageResource {0} Source type: '{1}', Location: '{2}'  ", resource.Guid, resource.SourceType, resource.Location));
						}
                }
                catch (Exception e)
                {
                        // An exception affects only the current resource; the loop continues with
                        // the rest.
                        EventLog.ReportWarning(string.Format("SoftwareManagementInstallation: Unable to change source type of SoftwarePackageResource {0} with error '{1}'", resource.Guid, e.Message));
                    //do not mark for retry
                }
            }
        }
            return true;
        }

        #endregion
    }
}
