/*
 * Decides which columns and which table provider the policy target status control uses for each of
 * its three views. GetDataForView checks that a policy guid is set. It then sends AppliedBy to the
 * applied-by setup, Resources to the users-and-computers setup and every other view value to the
 * tasks-run setup. Each setup is a pair made of a virtual column method and a virtual factory, so
 * subclasses can change a view by overriding either half. The column methods share two format
 * templates whose doubled braces become grid field placeholders, and header texts come from a
 * static resource manager shared with subclasses.
 */
using System;
using System.Data;
using System.Web;
using ComponentArt.Web.UI;

using Brareza.DotNetLib.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.TaskBasedPolicies.Data;
using Brareza.TaskManagement.TaskBasedPolicies.UI.Controls;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
    /// <summary>
    /// Base class for PolicyTargetStatus data providers.
    /// This is responsible for getting the correct Views and data tables
    /// for the policy target status control.
    /// </summary>
    [System.Runtime.InteropServices.Guid("48537899-bc5f-4870-8081-10b3458c531c")]
    public class TaskBasedPolicyTargetStatusProvider : IPolicyTargetStatusControlDataProvider 
    {
        protected Guid m_policyGuid;
        /// <summary>
        /// Static and protected, so subclasses such as the client side task schedule provider read
        /// their headers from this type's resources.
        /// </summary>
        protected static BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(TaskBasedPolicyTargetStatusProvider));

        #region Grid Setup

		/// <summary>
		/// Under string.Format each {{{n}}} becomes the argument wrapped in single braces. For
		/// example, the arguments StatusIcon, Icon and Name yield src="{StatusIcon}", src="{Icon}"
		/// and {Name}, which the grid fills per row.
		/// </summary>
		private const string TemplateIconAndText = @"<div style=""display:block; position: relative""><div class=""AGridTextAbs"" style=""width: 42px; padding-top: 0.1em;""><img src=""{{{0}}}"" class=""AGridIcon"" /><img src=""{{{1}}}"" class=""AGridIcon"" /></div><div class=""AGridTextAbs"" style=""left: 42px;""><nobr>{{{2}}}</nobr></div></div>";
        private const string TemplateDefaultData = "<span class=\"AGridText\"><nobr>{{{0}}}</nobr></span>";

		/// <summary>
		/// Virtual, so a subclass can return a different icon-and-text layout for every column that
		/// uses it.
		/// </summary>
		public virtual string TwoIconAndTextTemplate { get { return TemplateIconAndText; } }
        public string DefaultDataTemplate { get {return TemplateDefaultData;} }

        public TaskBasedPolicyTargetStatusProvider(Guid policyGuid)
        {
            m_policyGuid = policyGuid;
        }
        protected virtual void SetupAppliedByGridColumns(BrarezaGridControlOptions options)
        {
            // Row key and drilldown URL columns with no header text and width 5, bound to the
            // same-named row fields.
            options.AddColumn(string.Empty, "KeyGuid", "{KeyGuid}", 5, false,true,false);
            options.AddColumn(string.Empty, "DrilldownUrl", "{DrilldownUrl}", 5, false, true, false);
            options.AddColumn(m_rm.GetString("user"), "UserName", string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "UserName"), 200, true, false, true);
            options.AddColumn(m_rm.GetString("computers"), "Computers", string.Empty, 75, true, false, false);
            options.AddColumn(m_rm.GetString("tasksRun"), "TasksRun", string.Empty, 75, false, false, false);
            options.AddColumn(m_rm.GetString("lastModified"), "ModifiedDate", string.Format(DefaultDataTemplate, "ModifiedDateText"), 140, true, false, false);

			// Each entry becomes the field placeholder for one status bar segment or for its text.
			// Here the text slot uses {StatusText}, while the column itself is named
			// ShortStatusText.
			string statusBar = string.Format( Brareza.TaskManagement.UI.TaskControls.StatusBar.GetHtmlTemplate(),
							  new object[] 
							  {
								  "{PercentSucceeded}",
								  "{PercentFailed}", 
								  "{PercentReplicated}", 
								  "{PercentOther}", 
								  "{StatusText}" } );

			string template = string.Format( "<div class=\"AGridText\">{0}</div>", statusBar );

			options.AddColumn( m_rm.GetString("status"), "ShortStatusText", template, 240, true, false, false );
		}
        protected virtual IPolicyTargetGridDataTableProvider CreateAppliedByGridProvider()
        {
            return new TaskBasedPolicyStatusAppliedByGridDataProvider(m_policyGuid);
        }

        protected virtual void SetupUsersAndComputersColumns(BrarezaGridControlOptions options)
        {
			options.AddColumn( string.Empty, "ResourceGuid", string.Empty, 10, false, true, false);
			options.AddColumn( string.Empty, "TargetGuid", string.Empty, 10, false, true, false);
            options.AddColumn(m_rm.GetString("resourceType"), "ResourceTypeText", string.Empty, 110, false, false, true);			
			options.AddColumn( m_rm.GetString("name"), "Name", string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "Name"), 200, true, false, true);
            options.AddColumn( m_rm.GetString("status"), "Status", string.Empty, 200, true, false, true);
			options.AddColumn( m_rm.GetString("tasksRun"), "TasksRun", string.Empty, 75, true, false, false );
            options.AddColumn( m_rm.GetString("addedBy"), "UserName", string.Empty, 120, true, false, true);
		}
        protected virtual IPolicyTargetGridDataTableProvider CreateUsersAndComputersGridProvider()
        {
            return new TaskBasedPolicyUsersAndComputersGridDataProvider(m_policyGuid);
        }

        /// <summary>
        /// Lays out seven columns ending with StatusText; the client side task schedule subclass
        /// relies on that order when it inserts EndTime before the last column.
        /// </summary>
        protected virtual void SetupTasksRunColumns(BrarezaGridControlOptions options)
        {
			options.AddColumn( string.Empty, "KeyGuid", "{KeyGuid}", 5, false, true, false );
			options.AddColumn( string.Empty, "GuidType", "{GuidType}", 5, false, true, false );
			options.AddColumn( string.Empty, "TaskUrl", "{TaskUrl}", 5, false, true, false );
			options.AddColumn( string.Empty, "DrilldownUrl", "{DrilldownUrl}", 5, false, true, false );

			string template = string.Format( TwoIconAndTextTemplate, "StatusIcon", "Icon", "InstanceName" );

			options.AddColumn(m_rm.GetString("taskdesc"), "InstanceName", template, 250, true, false, true );
			options.AddColumn(m_rm.GetString("starttime"), "StartTime", string.Format(DefaultDataTemplate, "StartTimeText"), 160, true, false, false);
			options.AddColumn(m_rm.GetString("status"), "StatusText", string.Empty, 250, true, false, true );
		}
        protected virtual IPolicyTargetGridDataTableProvider CreateTasksRunGridProvider()
        {
			return new TaskBasedPolicyTasksGridDataProvider(m_policyGuid);
        }

        #endregion

        #region IPolicyTargetStatusControlDataProvider Members

        public virtual void GetDataForView(PolicyTargetStatusControlView view, out BrarezaGridControlOptions options, out IPolicyTargetGridDataTableProvider tableProvider)
        {
            options = new BrarezaGridControlOptions();
            tableProvider = null;
            // A provider built with Guid.Empty can be constructed, but it fails here on first use.
            if (m_policyGuid == Guid.Empty)
            {
                throw new Exception("Cannot get data for view until a policy guid has been set");
            }
            if (view == PolicyTargetStatusControlView.AppliedBy)
            {
                SetupAppliedByGridColumns(options);
                tableProvider = CreateAppliedByGridProvider();
            }
            else if (view == PolicyTargetStatusControlView.Resources)
            {
                SetupUsersAndComputersColumns(options);
                tableProvider = CreateUsersAndComputersGridProvider();
            }
            else
            {
                // Any view value other than AppliedBy or Resources gets the tasks-run layout and
                // provider.
                SetupTasksRunColumns(options);
                tableProvider = CreateTasksRunGridProvider();
            }
        }

        #endregion
    }
}
