namespace Brareza.TaskManagement.UI.Controls
{
	using System;
	using System.Data;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Brareza.DotNetLib;
	using Brareza.DotNetLib.UI.Web;
	using Brareza.NS;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.StandardItems;
	using Brareza.NS.Utilities;
	using Brareza.Profiling;
	using Brareza.WebControls;
	using TaskMgmtCommon = Brareza.TaskManagement.Common;
	using Brareza.TaskManagement.TaskTypes;
	using Brareza.TaskManagement.UI.Exceptions;


	/// <summary>
	/// Panel used to create a new task of a selected task type.
	/// </summary>
	[Guid( "1882dd1e-0496-4795-9b28-7a19c9085cff" )]
	public class CreateNewTaskEditControl : Panel, INamingContainer
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( Resources ) );

		protected const string m_strAdvancedBtnId = "advancedDialog";

		// controls
		protected PageInstanceCache m_cache = new PageInstanceCache();
		protected StatusPanelControl m_statusPanel = new StatusPanelControl();
		protected SectionHeadingControl m_sectionHeader = new SectionHeadingControl();
		protected Panel m_panelSelectTask = new Panel();
		protected Panel m_panelTaskControls = new Panel();
		protected Label m_labelSelectTask = new Label();
		protected ItemEditNameControl m_editName = new ItemEditNameControl();
		protected bool m_bIsFirstLoad;
		protected WebControl m_taskEditWebControl;
		protected ITaskEditControl m_taskEditControl;
		protected Panel m_taskAdvancedPanel;
		protected HtmlButton m_taskAdvanced;

		public Label LabelSelectTask
		{
			get
			{
				EnsureChildControls();
				return m_labelSelectTask;
			}
			set
			{
				EnsureChildControls();
				m_labelSelectTask = value;
			}
		}

		public BrarezaTaskType TaskType
		{
			get
			{
				EnsureChildControls();

				BrarezaTaskType taskType = null;
				if( m_cache.Cache.ContainsKey( "m_taskType" ) )
					taskType = m_cache.Cache[ "m_taskType" ] as BrarezaTaskType;

				return taskType;
			}
			set
			{
				EnsureChildControls();

				// this is a null value, so the user has gone back up to the start
				if( value == null )
				{
					// show the select task type panel
					m_panelSelectTask.Visible = true;

					// remove and hide the task controls
					m_panelTaskControls.Visible = false;

					return;
				}

				bool bCreateTaskEditControl = true;
				if( m_cache.Cache.ContainsKey( "m_taskType" ) )
				{
					if( value.Guid == ( m_cache.Cache[ "m_taskType" ] as BrarezaTaskType ).Guid )
					{
						// this is the same task type, so we are not going to create a new task edit control
						bCreateTaskEditControl = false;
					}
					else
					{
						// new task type, so make sure the cached task instance is null.
						CachedTask = null;
					}
				}

				if( bCreateTaskEditControl )
				{
					m_cache.Cache[ "m_taskType" ] = value;
					m_bIsFirstLoad = true;
					CreateTaskEditControl();
				}
			}
		}

		/// <summary>
		/// Temporary storage for our task instance while we are editing its properties. Allows for
		/// user trial and error.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC06", Justification = "This is false positive. And not used in any redirect flow." )]
		private string CachedTaskName
		{
			get
			{
                return string.Format("{0}.CachedTask", Page.Request.QueryString["PageInstance"]);
			}
		}

		/// <summary>
		/// Task that is currently cached in the session. If there is no session or the cached value
		/// is null, it will return null.
		/// </summary>
		private object CachedTask
		{
			get
			{
				return Page.Session[ CachedTaskName ];
			}

			set
			{
				Page.Session[ CachedTaskName ] = value;
			}
		}

		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );

			if( !Page.IsPostBack && !IsComponentArtCallback && !Page.IsCallback )
			{
				CachedTask = null;
			}
		}
        virtual public Boolean IsComponentArtCallback
        {
            get
            {
                bool isComponentArtCallback = false;

                // check to see if there is a query string item that matches the format that we know the
                // component art requests to, which indicates that this is an async callback from their control
                // this MUST BE the simplest way to do this... 
                if (this.Context != null && this.Context.Request != null)
                {
                    foreach (string n in this.Context.Request.Params.AllKeys)
                    {
                        if (n != null && n.StartsWith("Cart_") && n.IndexOf("_Callback") > 0)
                        {
                            isComponentArtCallback = true;
                            break;
                        }
                    }
                }

                // see if this is a normal xhr callback
                if (Page.IsCallback == true)
                {
                    isComponentArtCallback = true;
                }

                return isComponentArtCallback;
            }
        }
		/// <summary>
		/// Gets an instance of the task that is currently being used to create a new task
		/// </summary>
		virtual public IBaseTask Task
		{
			get
			{
				EnsureChildControls();

				IBaseTask taskInstance = null;
				if( CachedTask != null )
					taskInstance = CachedTask as IBaseTask;
				else if( TaskType != null )
				{
					taskInstance = TaskType.CreateNew();
					CachedTask = taskInstance;
				}

				return taskInstance;
			}
		}

		public TaskMgmtCommon.NSItemGuid CreateNewItemFolder
		{
			get
			{
				EnsureChildControls();

				TaskMgmtCommon.NSItemGuid nsItemGuidFolder = TaskMgmtCommon.NSItemGuid.EmptyItem;
				if( m_cache.Cache.ContainsKey( "m_createNewItemFolder" ) )
					nsItemGuidFolder = m_cache.Cache[ "m_createNewItemFolder" ] as TaskMgmtCommon.NSItemGuid;

				return nsItemGuidFolder;
			}
			set
			{
				EnsureChildControls();
				this.m_cache.Cache[ "m_createNewItemFolder" ] = value;
			}
		}

		/// <summary>
		/// CTOR
		/// </summary>
		public CreateNewTaskEditControl()
		{
			CssClass = "BrarezaTMEditControlBase";
		}

		/// <summary>
		/// Saves the current UI display data to the Task instance (create new).
		/// </summary>
		virtual public IBaseTask SaveTask()
		{
			EnsureChildControls();

			// 
			// get the common items
			// 
			Task.Name = m_editName.Name;
			Task.Description = TaskType.Description;

			if( m_editName.Name.Trim().Length == 0 )
				throw new ParameterValidationException( _rm.GetString( "taskNameMustHaveValue" ) );

			// remove status information
			m_statusPanel.RemoveAllMessages();

			// save the specific task value
			m_taskEditControl.SaveTaskValues( Task );

			// create the task in db
			Task.Create( TaskType.ProductGuid );
			Task.Save();

			// move the task to the specified create new folder
			Task.MoveToFolder( CreateNewItemFolder.Guid );

			return Task;
		}

		/// <summary>
		/// Utility method to add message to display for failed validation
		/// </summary>
		/// <param name="message">message to add to display</param>
		/// <param name="type">category of the message</param>
		virtual public void AddMessage( string message, StatusType type )
		{
			EnsureChildControls();
			m_statusPanel.AddMessage( message, type );
			m_statusPanel.Visible = true;
		}

		/// <summary>
		/// New tasks live in the session, there we clean them up as needed
		/// </summary>
		virtual public void ClearSessionCache()
		{
			EnsureChildControls();

			// clear the page cached
			m_cache.Clear();

			// clear the current task we have in memory
			CachedTask = null;
		}

		protected override void CreateChildControls()
		{
			// m_cache
			m_cache.ID = "m_c";
			this.Controls.Add( m_cache );

			// set the panel type id
			m_panelSelectTask.ID = "m_pst";
			this.Controls.Add( m_panelSelectTask );

			// set the task control id
			m_panelTaskControls.ID = "m_ptc";
			this.Controls.Add( m_panelTaskControls );
			m_panelTaskControls.Visible = false;

			// m_statusPanel
			m_statusPanel.ID = "m_sp";
			m_panelTaskControls.Controls.Add( m_statusPanel );
			m_statusPanel.Visible = false;

			// m_editName
			m_editName.ID = "m_en";
			m_panelTaskControls.Controls.Add( m_editName );

			// m_sectionHeader
			m_sectionHeader.ID = "m_sh";
			m_panelTaskControls.Controls.Add( m_sectionHeader );

			// m_labelSelectTask
			m_labelSelectTask.ID = "m_lst";
			m_panelSelectTask.Controls.Add( m_labelSelectTask );
			m_labelSelectTask.Style[ HtmlTextWriterStyle.TextAlign ] = "center";

			// if we have an item init
			if( TaskType != null )
				CreateTaskEditControl();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad (e);
			EnsureChildControls();
		}

		/// <summary>
		/// Creates the task edit control for this task type (via TaskType property).
		/// Initializes as appropriate.
		/// </summary>
		protected virtual void CreateTaskEditControl()
		{
			// remove old control if needed
			if( m_taskEditWebControl != null )
				m_panelTaskControls.Controls.Remove( m_taskEditWebControl );

			// load our task edit control, this is dynamic per task type
			m_taskEditControl = ClassActivator.CreateInstance( Task.TaskEditControl.Guid ) as ITaskEditControl;
			m_taskEditWebControl = m_taskEditControl as WebControl;

			// let the task control know what it is editing
			m_taskEditControl.SetTaskInstance( Task );

			if( m_taskEditControl is ITaskEditControlNameChange )
			{
				// set the client function for name changes
				( m_taskEditControl as ITaskEditControlNameChange ).ClientSideNameChange = m_editName.ClientSideNameChangeFunction;
			}

			// add our task edit control, typically this would be the only
			// visible control to the screen that the user will interact with
			m_taskEditWebControl.ID = JavascriptHelper.FixControlName( m_taskEditControl.GetType().FullName );
			m_panelTaskControls.Controls.Add( m_taskEditWebControl );
			
            if(Task.HasUIAdvancedProperties)
			{
				// add the advanced button
				m_taskAdvanced = new HtmlButton();
				m_taskAdvanced.ID = m_strAdvancedBtnId;
				m_taskAdvanced.Attributes.Add( "onclick", "showAdvancedProperties(); return false;" );
				m_taskAdvanced.InnerHtml = Resources.GetString( "advancedButtonText" );
				m_taskAdvanced.Style[ "float" ] = "right";
				m_taskAdvanced.Attributes.Add( "class", "BrarezaTMButton" );
				// add a panel to make it display correctly
				m_taskAdvancedPanel = new Panel();
				m_taskAdvancedPanel.ID = "m_tav";
				CssStyleCollection panelStyle = m_taskAdvancedPanel.Style;
				panelStyle[ "width" ] = "100%";
				panelStyle[ "float" ] = "right";
				m_taskAdvancedPanel.Controls.Add( m_taskAdvanced );
				m_panelTaskControls.Controls.Add( m_taskAdvancedPanel );
			}

			if( m_bIsFirstLoad )
				InitializeControlsForNewTask();

			// set the view
			m_panelSelectTask.Visible = false;
			m_panelTaskControls.Visible = true;
		}

		/// <summary>
		/// Server Side check to see whether or not to show the 'advanced' button
		/// </summary>
		protected void CheckForAdvancedButton()
		{
			if(Task != null)
			{
				if(Task.HasUIAdvancedProperties)
				{
					if( m_taskAdvancedPanel != null )
					{
						int counter = 0;
						int pos = 0;
						int index = 0;
						Control[] snapshot = new Control[ m_panelTaskControls.Controls.Count ];
						m_panelTaskControls.Controls.CopyTo( snapshot, 0 );
						System.Collections.IEnumerator enumerator = snapshot.GetEnumerator();
						while(enumerator.MoveNext())
						{
							try
							{
								Panel curControl = enumerator.Current as Panel;
								if(curControl == null)
								{
									pos++;
									continue;
								}
								if( curControl.ID.Equals(m_taskAdvancedPanel.ID) )
									counter++;
								if(counter == 1)
									index = pos;
								if(counter > 1)
									m_panelTaskControls.Controls.RemoveAt(index);
							}
							catch{}
							pos++;
						}
					}
				}
				else
				{
					// if the advanced panel is present and there are no advanced properties, take it out.
					if( m_taskAdvancedPanel != null )
						m_panelTaskControls.Controls.Remove(m_taskAdvancedPanel);
				}
			}
		}

		/// <summary>
		/// This method combines server side logic and prepares displays and settings.
		/// It is run as late as possible in the web page process to 
		/// insure the correct state of things before rendering is complete.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );
			CheckForAdvancedButton();
		}

		/// <summary>
		/// Overriding the control's Render method.
		/// </summary>
		/// <param name="writer">An HtmlTextWriter stream.</param>
		protected override void Render( HtmlTextWriter writer )
		{
			base.Render( writer );
			if(TaskType != null)
			{
				writer.Write(@"<script language=""javascript"" type=""text/javascript"">
					function showAdvancedProperties()
					{{
						top.windowManager.openDialog( '/Brareza/TaskManagement/AdvancedOptionsDialog.aspx?CachedTaskName={0}&ItemGuid={1}', '', '500x500', closeAdvancedOptionsPopUp )
					}}</script>",
					HttpUtility.JavaScriptStringEncode( HttpUtility.UrlEncode( CachedTaskName ) ),
					(Task as IItem).Guid.ToString());
			}
		}

		/// <summary>
		/// This method is here if you need to override the update processing the take place because
		/// this is a new tasks and we are seeing our task instance for the first time.
		/// </summary>
		protected virtual void InitializeControlsForNewTask()
		{
			m_taskEditControl.ResetControl( Task );
			m_sectionHeader.Text = m_taskEditControl.ControlDescription;
			m_editName.Name = TaskType.Name;
			
            // Setting the base name for use when appending " - " to form new names off of copying tasks
            m_editName.BaseItemName = TaskType.Name;
			m_editName.Description = TaskType.CreateNewToolTip;
			m_editName.IconUrl = TaskType.LargeIconUrl;
		}
	}
}
