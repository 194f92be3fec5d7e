/*
 * Gives task items a common run and stop protocol. ExecuteTask records the ItemTaskState, clears
 * the stop flag, marks the task executing and calls the virtual OnExecuteTask. Failures are logged
 * with the task name and Guid and rethrown, and the executing flag is cleared either way. Stop
 * sets a flag that OnExecuteTask implementations read through IsStopRequested, then calls OnStop.
 * StartTask hands the task to ItemTaskManager, and IsRunning reads status back from it, while
 * IsExecuting and IsRunningInstance reflect only this instance.
 */
namespace Brareza.NS.StandardItems.Tasks
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;

	using Brareza.NS;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.ItemTaskManagement;
	using Brareza.NS.Licensing;
	using Brareza.NS.Scoping;

    using System.Xml;

	/// <summary>
	/// Base implementation of standard item behaviour for ItemTasks
	/// </summary>
    [Serializable]
    [Guid("313CCC5C-FE81-4a74-93FC-E7F0B4FE9AA8")]
    public class BaseItemTask : Item, IItemTask
    {
		public BaseItemTask()
        {
        }

        public bool IsStoppable
        {
            get { return true; }
        }
        
        public object ExecuteTask( Hashtable taskArgs, ItemTaskState state )
        {
			m_bIsExecuting = true;
            // The state is never reset here, so IsRunningInstance stays true once this instance
            // has executed.
            m_runningState = state;
		    m_bStopRequested = false;

		    object result = null;
	        try
            {
                result = OnExecuteTask(taskArgs);
            }
            catch(Exception taskException)
            {
                Brareza.NS.Logging.EventLog.ReportError(string.Format("Error executing Task {0} ({1}). Exception: {2}", Name, Guid.ToString(), taskException.ToString()));
                // throw; rethrows with the original stack trace after logging.
                throw;
            }
		    finally
		    {
                 m_bIsExecuting = false;
            }

            return result;
        }

        public void Stop()
        {
			// Stop sets a flag and then calls OnStop; subclasses must poll IsStopRequested in
			// OnExecuteTask.
			m_bStopRequested = true;
			OnStop();
        }

        protected virtual object OnExecuteTask(Hashtable taskArgs)
        {
            // Do Nothing
            return null;
        }

        protected virtual void OnStop()
        {
        }


        public bool IsRunning
        {
            get
            {
                // Asks ItemTaskManager by Guid, so the result is not tied to this object; a
                // missing state counts as not running.
                ItemTaskState state = ItemTaskManager.GetItemTaskState(Guid);
                if (state == null)
                    return false;

                return state.Status == ItemTaskStatus.Running;
            }
        }

        public bool IsRunningInstance
        {
            get {return m_runningState != null;}
        }

        protected bool IsStopRequested
        {
            get { return m_bStopRequested; }
        }

        public bool IsExecuting
        {
			get { return m_bIsExecuting; }
        }

        public void StartTask()
        {
            ItemTaskManager.Start( Guid, new Hashtable() );
        }

        public void StartTask( Hashtable args )
        {
            ItemTaskManager.Start( Guid, args );
        }

		#region Item overrides

		protected override void OnFromXml( XmlNode itemNode )
		{
			base.OnFromXml( itemNode );
			// Presentation data reads from the same node after base parsing, and OnToXml writes it
			// in the same order.
			m_presentationData.OnFromXml( itemNode );
		}

		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			base.OnToXml( xmlBuilder );
            m_presentationData.OnToXml(xmlBuilder);
		}

        protected override string OnGetBaseUrl( Hashtable args)
        {
            return m_presentationData.PresentationDebugUrl;
        }

		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return m_presentationData.GetTreeNodeImage( treeNodeImage, "/Brareza/images/icn20Services.gif" );
		}

		#endregion

		/// <summary>
		/// The running state and stop flag are NonSerialized and come back as null and false on a
		/// deserialized copy, while m_bIsExecuting is serialized with the item.
		/// </summary>
		[NonSerialized]
        private ItemTaskState m_runningState;

        private bool m_bIsExecuting = false;

        [NonSerialized]
        private bool m_bStopRequested = false;

        //
        // Implementation
        //

		ItemPresentationData m_presentationData = new ItemPresentationData();
	}

}
