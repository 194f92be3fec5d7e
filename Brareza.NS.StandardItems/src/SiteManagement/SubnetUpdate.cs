/*
 * An item that refreshes subnet resources through SubcylaDor.UpdateSubnetResources, either on a
 * schedule through OnSchedule or as a task through ExecuteTask. The task cannot be stopped:
 * IsStoppable is false and Stop throws. Its saved state is the base item state wrapped in a
 * policyData element.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.SiteManagement
{
	[Serializable]
	[Guid("727FE7B1-7AF3-4ced-9A50-C42F88E3C934")]
    public class SubnetUpdate : Item, IItemScheduling, IItemTask
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SubnetUpdate() : base()
		{

		}

		#region Policy Item Overridden Methods

		/// <summary>
		/// The base OnSchedule is not called; only the subnet update runs.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			SubcylaDor.UpdateSubnetResources();
		}

        // IItemTask.ExecuteTask
        public object ExecuteTask( Hashtable args, ItemTaskState state )
        {
            SubcylaDor.UpdateSubnetResources();
            // The task returns no result, and args and state are not read.
            return null;
        }

        public bool IsStoppable
        {
            get { return false; }
        }

        public void Stop()
        {
            // Callers should check IsStoppable first, since calling Stop always throws.
            throw new BrireRenException( "This task is not stoppable." );
        }

		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", Name));

			// Write out our policy data
			xmlBuilder.WriteStartElement("policyData");
			// The base state sits inside policyData, and OnRestoreState passes the element
			// straight to the base.
			base.OnSaveState (xmlBuilder);
			xmlBuilder.WriteEndElement();
		}

		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", Name));
			base.OnRestoreState (restoreXmlElement);
		}
		#endregion


    }
}
