/*
 * Server side of a dialog that creates or edits the condition of an if-then-else node in a job
 * document kept in session state. Query parameters give the session item, the selected node, the
 * createNew flag and class GUIDs. Lazy properties turn these into a cloned job document, the
 * condition node, its task instance and its JobCondition, and each result is stored once in
 * m_cache under its own key so later reads share the same objects. Page_Load builds the task's
 * edit control and fills it from the JobCondition. OK_Click writes the edited condition list back
 * into the cloned document, stores a return value in session and closes the dialog through startup
 * script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.WebControls;
using Brareza.WebControls.DataProviders;

namespace Brareza.TaskManagement.Web
{
    public class EditConditionDialog : BrarezaPageInstanceCachePage
    {
        protected WebControl m_taskEditControl;

        [Obsolete("Obsoleted in 7.7. Will be removed in a future release.")]
        protected ModalDialogCloser m_closer;
        protected HtmlForm mainForm;
        protected DotNetLib.UI.WebControls.SectionLayoutControl m_layout;
        protected PageTitleControl m_pageTitle;
        protected StatusPanelControl m_statusPanel;
        protected PlaceHolder m_placeCondition;
        protected DialogBannerBottomControl m_okCancel;
        protected Brareza.WebControls.PageDirtyControl m_basePageDirtyCtrl;
		protected PageInstanceCache m_cache;
        protected string m_dialogArgumentSessionName = string.Empty;

        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(Resources));

		/// <summary>
		/// Session key under which the job document is kept; it is also the prefix of the
		/// "&lt;name&gt;.returnValue" key that OK_Click writes.
		/// </summary>
		protected string SessionItemName
		{
			get
			{
				return this.Request.QueryString["sessionItem"];
			}
		}
		protected Guid ConditionNodeTypeGuid
		{
			get
			{
				// The Guid constructor throws when conditionNodeTypeGuid is missing or malformed,
				// so creating a new node needs that parameter.
				return new Guid(this.Request.QueryString["conditionNodeTypeGuid"]);
			}
		}

		/// <summary>
		/// The first read clones the BaseJobRoot held in Session under SessionItemName and caches
		/// the clone. Every edit made through this property goes to the object returned by Clone()
		/// rather than to the session's object, until OK_Click hands the document back in the
		/// return value.
		/// </summary>
		protected BaseJobRoot JobDocument
		{
			get
			{
                this.EnsureChildControls();
				if (!m_cache.Cache.ContainsKey("JobDocument"))
				{
                    BaseJobRoot tempJobDocument = (BaseJobRoot)HttpContext.Current.Session[this.SessionItemName];
                    m_cache.Cache["JobDocument"] = tempJobDocument.Clone();
				}
				
				return m_cache.Cache["JobDocument"] as BaseJobRoot;
			}
		}

        // Obsolete -- CurrentTask does not support processing of not yet saved condition nodes
        [Obsolete("CurrentTask does not support handling of not saved condtions. Use CurrentTaskInstance")]
		protected IBaseTask CurrentTask
		{
			get
			{
                this.EnsureChildControls();
				if (!m_cache.Cache.ContainsKey("CurrentTask"))
				{
					if (CreateNew == true)
					{
						m_cache.Cache["CurrentTask"] = ClassActivator.CreateInstance(ConditionTaskClassGuid.Guid); 
					}
					else
					{
                        m_cache.Cache["CurrentTask"] = VersionItem.GetVersion(ConditionNode.Condition.TaskVersionGuid);
					}
				}

				return m_cache.Cache["CurrentTask"] as IBaseTask;
			}
		}

		/// <summary>
		/// Gives the condition task whose TaskEditControl GUID selects the edit control; the result
		/// is cached under "CurrentTaskInstance".
		/// </summary>
		protected IBaseTask CurrentTaskInstance
		{
			get
			{
				this.EnsureChildControls();
				if (!m_cache.Cache.ContainsKey("CurrentTaskInstance"))
				{
					if (CreateNew == true)
					{
						m_cache.Cache["CurrentTaskInstance"] = ClassActivator.CreateInstance(ConditionTaskClassGuid.Guid); 
					}
					else
					{
						IConditionTask task;
						// A Conditions entry under the node's key takes precedence: its
						// ConditionTaskClassGuid is instantiated, so a condition that exists only
						// in the document still gets a task. Without an entry, the saved version
						// is loaded by that key.
						if (JobDocument.Conditions.ContainsKey(ConditionNode.Condition.TaskVersionGuid.Guid))
						{
							Guid taskClassGuid = JobDocument.Conditions[ConditionNode.Condition.TaskVersionGuid.Guid].ConditionTaskClassGuid;
							task = (IConditionTask)ClassActivator.CreateInstance(taskClassGuid);
						}
						else
						{
							task = (IConditionTask)VersionItem.GetVersion(ConditionNode.Condition.TaskVersionGuid);
						}

						m_cache.Cache["CurrentTaskInstance"] = task;
						return task;
					}
				}
				return m_cache.Cache["CurrentTaskInstance"] as IBaseTask;
			}
		}

        /// <summary>
        /// Returns the condition list source for the edit control. A new condition gets an empty
        /// JobCondition of the requested class. An edited one uses the document's entry, or builds
        /// one from the saved version's PrevReturnConfig.ConditionList and adds it to the document,
        /// so that OK_Click later finds it and carries over its version and class.
        /// </summary>
        protected JobCondition GetJobCondition()
        {
            this.EnsureChildControls();
			if (!m_cache.Cache.ContainsKey("JobCondition"))
			{
                JobCondition jobCondition = null;
                if (CreateNew == true)
                {
                    jobCondition = new JobCondition(ConditionTaskClassGuid.Guid);
                }
                else
                {
                    TaskVersionGuid taskVersionGuid = ConditionNode.Condition.TaskVersionGuid;
					BaseJobRoot jobDocument = JobDocument;
                    if (jobDocument.Conditions.ContainsKey(taskVersionGuid.Guid))
                    {
                        jobCondition = jobDocument.Conditions[taskVersionGuid.Guid];
                    }
                    else
                    {
                        IPreviousReturnValueTask baseTask = (IPreviousReturnValueTask)VersionItem.GetVersion(ConditionNode.Condition.TaskVersionGuid);
                        jobCondition = new JobCondition(ConditionNode.Condition.TaskVersionGuid.Guid, baseTask.GetType().GUID, SelectedNode.Guid, baseTask.PrevReturnConfig.ConditionList);
                        jobDocument.Conditions.Add(taskVersionGuid.Guid, jobCondition);
                    }                    
                }

				m_cache.Cache["JobCondition"] = jobCondition;
				return jobCondition;
			}
			
			return m_cache.Cache["JobCondition"] as JobCondition;

        }

		/// <summary>
		/// When creating, this is the node the new condition node is added under; when editing, it
		/// is the condition node itself, looked up with FindNode.
		/// </summary>
		protected JobNodeGuid SelectedNode
		{
			get
			{
				return new JobNodeGuid(this.Request.QueryString["selectedNodeGuid"]);
			}
		}

		protected bool CreateNew
		{
			get
			{
				// Boolean.Parse accepts "true" or "True" in any case. A missing value throws
				// ArgumentNullException, and a value such as "1" throws FormatException.
				return Boolean.Parse(this.Page.Request.Params["createNew"]);
			}
		}

        protected Guid ConditionBaseTypeFilter
        {
            get
            {
                return new Guid(this.Page.Request.Params["baseClassGuid"]);
            }
        }

		protected NSClassGuid ConditionTaskClassGuid
		{
			get
			{
				return new NSClassGuid(this.Page.Request.QueryString["ConditionTaskClassGuid"]);
			}
		}

		/// <summary>
		/// Creating instantiates the node type from conditionNodeTypeGuid, adds it under
		/// SelectedNode in the cloned document and gives its condition the EmptyTask key. Editing
		/// finds SelectedNode in the document and throws unless it is an IBaseIfThenElseJobNode.
		/// </summary>
		protected IBaseIfThenElseJobNode ConditionNode
		{
			get
			{
                this.EnsureChildControls();
				if (!m_cache.Cache.ContainsKey("ConditionNode"))
				{
					if (CreateNew == true)
					{
						m_cache.Cache["ConditionNode"] = ClassActivator.CreateInstance(ConditionNodeTypeGuid);

						JobDocument.AddNodeToJob(m_cache.Cache["ConditionNode"] as IBaseJobNode, SelectedNode);
						((IBaseIfThenElseJobNode)m_cache.Cache["ConditionNode"]).Condition.TaskVersionGuid = TaskVersionGuid.EmptyTask;
					}
					else
					{
						IBaseJobNode jobNode = JobDocument.FindNode(SelectedNode);
						if (jobNode == null)
						{
							throw new Exception("Unable to find condition node");
						}

						if ((jobNode is IBaseIfThenElseJobNode) == false)
						{
							throw new Exception("Found node this isn't an IBaseIfThenElseJobNode");
						}

						m_cache.Cache["ConditionNode"] = jobNode as IBaseIfThenElseJobNode;
					}
				}

				return m_cache.Cache["ConditionNode"] as IBaseIfThenElseJobNode;
			}
		}

        /// <summary>
        /// Sets the title from resources and wires OK to the server-side save.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls ();

            SimplePageTitleProvider pageTitleProvider = new SimplePageTitleProvider();
            pageTitleProvider.Title = _rm.GetString("conditionDialogTitle");
            pageTitleProvider.Description = _rm.GetString("editConditionDescription");
            pageTitleProvider.IconUrl = "/Brareza/TaskManagement/images/condition32.gif";
            m_pageTitle.DataProvider = pageTitleProvider;


            m_okCancel.ConfirmationControl.ButtonOK.Click+=new EventHandler(OK_Click);
            // Cancel is handled in browser script, which passes a "canceled" dialog result to
            // tmCommonCloseDialogWindow.
            m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow('"+Escaping.Escape("<dialog result=\"canceled\"/>")+"');";
        }

        protected void OK_Click(object sender, EventArgs e)
        {
            // Messages from an earlier attempt are cleared so that only this attempt's outcome is
            // shown.
            m_statusPanel.RemoveAllMessages();
			try
			{
				if (((IConditionTaskEditControlV2)m_taskEditControl).ValidValues == true)
				{
					BaseJobRoot jobDoc = this.JobDocument;

                    Guid taskVersionGuid = Guid.Empty;
                    // For a new condition the class comes from the query string; for an edit both
                    // GUIDs start empty and are filled from the existing entry.
                    Guid classGuid = CreateNew == false ? Guid.Empty : this.ConditionTaskClassGuid.Guid;
                    // An existing entry under the node's current key supplies the version and
                    // class, and is removed so that no entry is left under the old key if the key
                    // changes. Example: editing saved condition G, GetJobCondition added an entry
                    // keyed G with version G, so here taskVersionGuid becomes G and classGuid
                    // becomes the saved task's type GUID before the entry is re-added under G.
                    if (jobDoc.Conditions.ContainsKey(this.ConditionNode.Condition.TaskVersionGuid.Guid))
                    {
                        JobCondition old = jobDoc.Conditions[this.ConditionNode.Condition.TaskVersionGuid.Guid];
                        taskVersionGuid = old.TaskVersionGuid;
                        classGuid = old.ConditionTaskClassGuid;

                        jobDoc.Conditions.Remove(this.ConditionNode.Condition.TaskVersionGuid.Guid);
                    }

                    // cast to IConditionTaskEditControlV2
                    BaseConditionEntryList conditionList = ((IConditionTaskEditControlV2)m_taskEditControl).GetConditionList();

                    TaskVersionGuid objectTaskVersionGuid;
                    if (CreateNew == true)
                    {
                        // A new condition gets a fresh random key instead of the EmptyTask key it
                        // was given in ConditionNode.
                        objectTaskVersionGuid = new TaskVersionGuid(Guid.NewGuid());
                    }
                    else
                    {
                        // An edited condition keeps the node's key; the stored version of a
                        // condition created in this edit session is still empty.
                        objectTaskVersionGuid = this.ConditionNode.Condition.TaskVersionGuid;
                    }

					this.ConditionNode.Condition.TaskVersionGuid = objectTaskVersionGuid;
                    // The entry is keyed by the node's key, but the stored version is the
                    // carried-over one, which is Guid.Empty for new conditions; saving the job
                    // creates their condition tasks.
                    jobDoc.Conditions[objectTaskVersionGuid.Guid] = new JobCondition(taskVersionGuid, classGuid, this.ConditionNode.JobNodeGuid.Guid, conditionList );

					// The return value carries the node GUID, the edited document and the create
					// flag, and it is stored in session under SessionItemName + ".returnValue".
					AddJobScriptActionReturnValue returnValue = new AddJobScriptActionReturnValue(ConditionNode.JobNodeGuid, jobDoc, CreateNew);
                    this.Page.Session[this.SessionItemName + ".returnValue"] = returnValue;

					this.Page.ClientScript.RegisterStartupScript(
						   this.GetType(),
						   "tmCommonCloseDialogWindow",
                           "<script type=\"text/javascript\">tmCommonCloseDialogWindow('" + Escaping.Escape("<dialog result=\"success\"/>") + "');</script>"  );
                    PageIsClosing = true;
                }
				else
				{
                    // Invalid values stop the save before the document is touched, and only an
                    // error message is shown.
                    m_statusPanel.AddMessage(Resources.GetString("conditionValuesNeeded"), StatusType.Error);
				}
			}
			catch (Exception exception)
			{
				// Validation exceptions show their own message; any other exception is logged and
				// replaced by a generic save-error message.
				if (exception is Brareza.TaskManagement.UI.Exceptions.IUIValidationException)
				{
			        m_statusPanel.AddMessage(exception.Message, StatusType.Error);
				}
				else
				{
					EventLog.ReportException("Error saving condition", exception); 
                    m_statusPanel.AddMessage(Resources.GetString("conditionSaveError"), StatusType.Error);
				}
			}
        }


		/// <summary>
		/// Runs on every request, postbacks included. Load comes before postback events in ASP.NET,
		/// so the dynamically created edit control exists again when OK_Click reads it.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{			
			this.EnsureChildControls();
			CreateTaskEditControl();
			((IConditionTaskEditControlV2)m_taskEditControl).ResetControl( this.GetJobCondition().ConditionEntryList );
		}

		protected void CreateTaskEditControl()
		{
			// The control class comes from the task instance's TaskEditControl GUID. The casts
			// below throw InvalidCastException if that class does not implement
			// IConditionTaskEditControlV2.
			m_taskEditControl = (WebControl)ClassActivator.CreateInstance(this.CurrentTaskInstance.TaskEditControl.Guid);

            ((IConditionTaskEditControlV2)m_taskEditControl).JobDocument = this.JobDocument;
            ((IConditionTaskEditControlV2)m_taskEditControl).JobNodeGuid = ConditionNode.Condition.JobNodeGuid;
            // A fixed ID lets ASP.NET match the recreated control to its posted values on
            // postback.
            m_taskEditControl.ID = "m_taskEditControl";
			m_placeCondition.Controls.Add(m_taskEditControl);
		}
    }


}
