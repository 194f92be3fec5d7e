/*
 * Runs one step of a web wizard where the user picks the target collections for a task and sets
 * its run and removal options. On first load, Page_Load builds a default selection from the
 * Container page: collections chosen there, or a new hidden collection made by
 * CreateNewCollectionForResources from the selected computers. The page's choices live in fields
 * tagged Persist(Scope.Server). SavePage copies the controls into them, building schedule XML on
 * the way, and Page_Load and Page_PreRender copy them back into the controls on each request. The
 * Next and Finish buttons are allowed only after DoValidations, and collectionPicker_Change drops
 * collections the user lacks permission to apply tasks to.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Text;

using Brareza;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.Resource.StandardResources;
using Brareza.SV.Constants;
using Brareza.SV;
using Brareza.SV.Resources;
using Brareza.SV.Utilities;
using Brareza.SV.Web.Controls;

namespace Brareza.SV.Web.Wizard
{
	public class wizSVCollectionSchedule1 : Brareza.NS.UI.Controls.WebWizardPage
	{
		private wizSVPackage		m_pagePackage;
		
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent must run before base.OnInit, because that call raises Init;
			// attaching the handlers later would leave Page_Init unrun.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		
			this.Load += new System.EventHandler(this.Page_Load);
			this.PageLoad += new PersistenceEventHandler(this.LoadPage);
			this.Init += new EventHandler(this.Page_Init);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.PageSave += new PersistenceEventHandler(this.SavePage);
			this.collectionPicker.Change += new EventHandler(this.collectionPicker_Change);
		}
		
		/// <summary>
		/// Runs on the wizard's PageLoad persistence event and attaches the navigation handlers to
		/// the shared wizard buttons.
		/// </summary>
		public void LoadPage()
		{
			base.WizardBack.ServerClick		+= new WizardButton.WizardNavigationEventHandler(this.OnWizardBack);
			base.WizardNext.ServerClick		+= new WizardButton.WizardNavigationEventHandler(this.OnWizardNext);
			// Finish shares the Next handler, so finishing from this step runs the same validation
			// as moving forward.
			base.WizardFinish.ServerClick	+= new WizardButton.WizardNavigationEventHandler(this.OnWizardNext);
		}

		/// <summary>
		/// Runs on the PageSave persistence event. On postback it copies the picker and the two
		/// option controls into the persisted fields. Any exception is logged and swallowed, so
		/// fields after the failing step keep their earlier values.
		/// </summary>
		public void SavePage()
		{
			try
			{
				InitializeButtonProperties();
				if (IsPostBack)
				{
					// An empty picker selection is stored as a new empty collection rather than
					// the picker's own, so SourceCollectionGUID is never left null.
					if (collectionPicker.SelectedCollections.Count > 0)
					{
						SourceCollectionGUID = collectionPicker.SelectedCollections;	
					}
					else
					{
						SourceCollectionGUID = new GuidCollection();
					}

					// The manual/scheduled choice selects which of the two branches below fills
					// the shared fields; fields used only by the other branch keep their last
					// values.
					m_boolScheduledManual = ctrlRunOptions.ManualOption;

					if( ctrlRunOptions.ManualOption )
					{
						// manual addtask
						m_boolAllowIndependantExecution = true;
						m_boolRequiresUserActivation = false;	// run is not an option for manual addtask
						// Manual tasks carry an empty schedule document instead of the result of
						// GenerateClientScheduleXml.
						m_strClientScheduleXml = "<Schedule />";
						m_boolNotifyWhenAvailableManual = ctrlRunOptions.NotifyAvailableManual;
						m_boolNotifyBeforeExecution	= ctrlRunOptions.WarnBeforeRunningManual;
						m_iMaximumExecutionDeferral = 0;	// NOT ALLOWED
					}
					else
					{
						// scheduled addtask
						m_boolASAP = ctrlRunOptions.ASAP;
						m_boolAllowIndependantExecution = ctrlRunOptions.UserCanRun;
						m_boolNotifyWhenAvailableSchedule = ctrlRunOptions.NotifyAvailableSched;
						m_boolNotifyBeforeExecution		= ctrlRunOptions.WarnBeforeRunningSched;
						// A non-numeric deferral makes Int32.Parse throw; the catch below logs it
						// and the schedule fields after this line are not updated.
						m_iMaximumExecutionDeferral		= Int32.Parse( ctrlRunOptions.MaximumDeferral );
						m_boolRequiresUserActivation	= ctrlRunOptions.UserMustActivate;
						m_boolSchedule					= ctrlRunOptions.Schedule;
						m_boolScheduleASAP				= ctrlRunOptions.ScheduleASAP;
						m_boolWakeOnLAN					= ctrlRunOptions.WakeOnLAN;
						m_boolTickle					= ctrlRunOptions.Tickle;
						m_boolSnapshot					= ctrlRunOptions.Snapshot;
						m_strClientScheduleDescription	= ctrlRunOptions.ScheduleDescription;
						// Must come after the fields above are read, because it reads Schedule,
						// ScheduleXml and ASAP from the same control and overwrites
						// m_strClientScheduleXml.
						GenerateClientScheduleXml();
					}
					// Only the start-date field is tested; when it is filled, both hidden date
					// fields posted by the client are parsed with DateTime.Parse.
					if (Request["tbHdnFromDate"] != null && Request["tbHdnFromDate"].Trim() != "")
					{
						m_dtFromDateTime = DateTime.Parse(Request["tbHdnFromDate"]);
						m_intExpiresOn = ctrlTaskRemovalAvailability.Until;
						m_dtToDateTime = DateTime.Parse(Request["tbHdnToDate"]);
					}
					else
					{
						// Formatting now as "d MMM yyyy" and parsing it back drops the time, so
						// 14:30 today becomes today at 00:00:00. The null provider means the
						// current culture is used both ways, so the round trip matches.
						m_dtFromDateTime = DateTime.ParseExact(DateTime.Now.ToString("d MMM yyyy"),
							"d MMM yyyy",
							null);
						m_intExpiresOn = ctrlTaskRemovalAvailability.Until;
                        m_dtToDateTime = DateTime.ParseExact(DateTime.Now.ToString("d MMM yyyy"),
							"d MMM yyyy",
							null);
					}

					m_strUntilSelected = ctrlTaskRemovalAvailability.UntilSelectedText;
                    m_boolTaskRemoval = ctrlTaskRemovalAvailability.Remove;
					// The removal control's UTC flag is kept in m_boolDateTimeFormat and restored
					// into the same property in Page_Load.
					m_boolDateTimeFormat = ctrlTaskRemovalAvailability.UTC;
				}
			}
			catch( Exception e )
			{
				EventLog.ReportException(string.Empty, e);
			}
		}

		/// <summary>
		/// Runs on every request. On first load it seeds the selection from the Container page,
		/// then it always pushes the persisted fields back into the controls.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			m_cultureCurrent = Thread.CurrentThread.CurrentUICulture;
			ctrlTaskRemovalAvailability.TaskUIMode	= UIMode.License;	// always start out in licensing mode
			ctrlTaskRemovalAvailability.WizardType  = base.ParentWebWizard.WizardMode;


			if ( !IsPostBack )	// initial load
			{
				// The hidden field starts out holding the localized "schedule not defined" message
				// followed by a semicolon.
				tbHidden.Value = wizSVCollectionResMgr.GetString("errScheduleNotDefined") + ";";

				// Populate the collection picker with a collection containing the container and it's items.
                #region Collection Populate
				try
				{
					GuidCollection gcol = new GuidCollection();
					// Every branch below also requires SourceCollectionGUID to be empty, so a
					// selection restored from persisted state wins over what the Container page
					// offers.
					if(ContainerPage.Collection.Count > 0 && SourceCollectionGUID.Count == 0)
					{
						IItem item;
						foreach(Guid guid in ContainerPage.Collection)
						{
							item = Item.GetItem(guid);
							// Guids from the Container page that do not resolve to a
							// BaseCollection are skipped.
							if (item != null && item is BaseCollection)
							{
								gcol.Add( guid );
							}
						}
					}
					// single collection selection
					if (!ContainerPage.CollectionGuid.Equals(System.Guid.Empty) && SourceCollectionGUID.Count == 0)
					{
						gcol.Add( ContainerPage.CollectionGuid );
					}
					// computers, item guids or a single resource selected
					if ( ContainerPage.Computer.Count > 0 || !ContainerPage.ResourceGuid.Equals(System.Guid.Empty) || ContainerPage.ItemGuids.Count > 0 )
					{
						if(SourceCollectionGUID.Count == 0)
						{
							// Computers, item guids or a single resource are wrapped in a new
							// collection; Guid.Empty comes back when no computer resource was
							// found, and nothing is added.
							Guid tmpguid = CreateNewCollectionForResources();
							if(!tmpguid.Equals(System.Guid.Empty))
							{
								gcol.Add( tmpguid );		
							}
						}
					}
					//if a collection was not selected and a collection was created from the resources selected(computers or collections containing computers), set the SourceCollectionGUID
					//to the new collection.
					if(gcol.Count > 0)
					{
						SourceCollectionGUID = gcol;
					}
				}
				catch( Exception pe ) 
				{
					pe.Message.ToString();
				}
                #endregion
			}	// end of if (!Page.IsPostBack)

			// These assignments run on postbacks too, so the controls always reflect the persisted
			// fields rather than only what the browser posted.
			ctrlRunOptions.TaskUIMode = UIMode.License;
			ctrlRunOptions.TaskItem = PackagePage.m_AdvItem;
			ctrlRunOptions.RunMode = RunOption.ScheduledAndManual;
            ctrlRunOptions.ScheduleXml = m_strClientScheduleXml;
			collectionPicker.SelectedCollections = SourceCollectionGUID;
            ctrlTaskRemovalAvailability.Remove = m_boolTaskRemoval;
			ctrlTaskRemovalAvailability.UTC = m_boolDateTimeFormat;

			// Date parts are concatenated without padding, so month 3, day 5 at 9:07:05 gives a
			// value ending in "-3-5 9:7:5". SavePage later reads it back with DateTime.Parse.
			tbHdnFromDate.Value = m_dtFromDateTime.Year + "-" + m_dtFromDateTime.Month + "-" + m_dtFromDateTime.Day + " " + m_dtFromDateTime.Hour + ":" + m_dtFromDateTime.Minute + ":" +m_dtFromDateTime.Second; 
			ctrlTaskRemovalAvailability.Until = m_intExpiresOn;
			tbHdnToDate.Value = m_dtToDateTime.Year + "-" +  m_dtToDateTime.Month + "-" + m_dtToDateTime.Day + " " + m_dtToDateTime.Hour + ":" + m_dtToDateTime.Minute + ":" +m_dtToDateTime.Second; 
		}

		/// <summary>
		/// Override this just to make sure that we are appropriately checked and set
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// With scheduling off, any schedule XML is cleared and the schedule link shows the
			// localized "no schedule" text instead.
			if( !ctrlRunOptions.Schedule ) 
			{
				ctrlRunOptions.ScheduleXml = "";
				ctrlRunOptions.Schedulelink.InnerText = wizSVCollectionResMgr.GetString("msgNoScheduleDefined");
			}
#region setting ctrlRunOptions radio buttons
            if (SourceCollectionGUID.Count > 0)
            {
                ctrlRunOptions.ScheduledOption = (ctrlRunOptions.ASAP || ctrlRunOptions.Schedule);
                ctrlRunOptions.ManualOption = !ctrlRunOptions.ScheduledOption;
            }
            else
            {
                ctrlRunOptions.ScheduledOption = true;
                ctrlRunOptions.ManualOption = !ctrlRunOptions.ScheduledOption;
                ctrlRunOptions.ASAP = true;
                
            }
            


            // Restores the run options from the fields SavePage filled, so the user's earlier
            // choices come back after a round trip or on a return to this step.
            ctrlRunOptions.ManualOption = m_boolScheduledManual;
            ctrlRunOptions.ScheduledOption = !m_boolScheduledManual;
            ctrlRunOptions.ASAP = m_boolASAP;
            ctrlRunOptions.UserCanRun = m_boolAllowIndependantExecution;
            ctrlRunOptions.NotifyAvailableSched = m_boolNotifyWhenAvailableSchedule;
            ctrlRunOptions.WarnBeforeRunningSched = m_boolNotifyBeforeExecution;
            ctrlRunOptions.MaximumDeferral = m_iMaximumExecutionDeferral.ToString();
            ctrlRunOptions.Schedule = m_boolSchedule;
            ctrlRunOptions.ScheduleASAP = m_boolScheduleASAP;
            // ScheduleOnly is always the inverse of ScheduleASAP, so exactly one of the pair is
            // set.
            ctrlRunOptions.ScheduleOnly = !ctrlRunOptions.ScheduleASAP;

            ctrlRunOptions.NotifyAvailableManual = m_boolNotifyWhenAvailableManual;
            // Both warn-before-running settings come from the one m_boolNotifyBeforeExecution
            // field, which SavePage writes from whichever mode was active.
            ctrlRunOptions.WarnBeforeRunningManual = m_boolNotifyBeforeExecution;

            ctrlRunOptions.Snapshot = m_boolSnapshot;
            ctrlRunOptions.WakeOnLAN = m_boolWakeOnLAN;
            ctrlRunOptions.Tickle = m_boolTickle;
#endregion
            // Exposes the client IDs of the removal control's Until, start-date and end-date
            // inputs as global script variables, so client-side script can find those elements.
            StringBuilder sbVars = new StringBuilder();
            sbVars.AppendFormat("<script>var sUntilClientID = '{0}';", ctrlTaskRemovalAvailability.UntilClientID);
            sbVars.AppendFormat(" var sStartDateClientID = '{0}';", ctrlTaskRemovalAvailability.StartDateClientID);
            sbVars.AppendFormat(" var sEndDateClientID = '{0}';", ctrlTaskRemovalAvailability.EndDateClientID);
            sbVars.Append("</script>");
            // The "DefineVars" key means the block is emitted once per page even if this runs
            // again.
            Page.RegisterClientScriptBlock("DefineVars", sbVars.ToString());
		}

        #region Resource management
        /// <summary>
        /// This displays localized property names, procedure names, etc on initialization of the
        /// aspx form so that when the DoModal is performed, we won't lose all of these displaying
        /// as "##########s##" - names :)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Init(object sender, System.EventArgs e)
        {
            //setting labels
            lblCollectionTitle.Text = wizSVCollectionResMgr.GetString("lblCollectionTitle");
            // Labels and the picker's empty-list text are set in Init so they are localized before
            // any later page processing.
            lblAppliesToCollection.Text = wizSVCollectionResMgr.GetString("lblAppliesToCollection");
            lblScheduleTitle.Text = wizSVCollectionResMgr.GetString("lblScheduleTitle");
            lblRequiredField.Text = wizSVCollectionResMgr.GetString("lblRequiredField");
            collectionPicker.NoCollectionsString = wizSVCollectionResMgr.GetString("collpickerNoCollections");
        }
		#endregion

		#region Event handlers
		/// <summary>
		/// Make sure that a valid collection is selected.
		/// </summary>
		private void collectionPicker_Change( object sender, EventArgs e )
		{
			try
			{
				// Checks the selected collections against the permission to apply software
				// delivery tasks; ip.Check returns the subset the user may use.
				Guid ApplyPolicyGuid = new Guid(SecurityPermissionConstant.ApplySoftwareDeliveryTasksGuid);
				ItemPermissionAccess pa = SecurityActivator.CreateItemPermissionAccess(ApplyPolicyGuid);
				ItemPermission ip = new ItemPermission(pa, collectionPicker.SelectedCollections);
				GuidCollection accCol = null;
				accCol = ip.Check();
				// A null result is treated as "no access to any", which clears the whole selection
				// below.
				if (accCol == null)
				{
					accCol = new GuidCollection();
				}
				// When the permitted set differs from the selection, the picker is cut back to the
				// permitted set and a browser alert tells the user why.
				if( !accCol.Equals(collectionPicker.SelectedCollections) )
				{
					collectionPicker.SelectedCollections = accCol;
					string strMsg = 
						"<script language=\"javascript\">alert(\"{0}\");</script>";
					// Registering under a fixed key means the alert script is added at most once
					// per request.
					Page.RegisterClientScriptBlock("errCollectionRollout", 
						string.Format(strMsg, wizSVCollectionResMgr.GetString("errCollectionRollout")));		
				}
			}
			catch(Exception ex) 
			{
				// Failures are logged with the page name as the source and leave the selection
				// unchanged.
				EventLog.ReportError(ex.Message, "wizSVCollectionSchedule1");
			}
		}																			 
		#endregion
		/// <summary>
		/// On Back buttons, we go back to the right page
		/// </summary>
		/// <returns></returns>
		protected bool OnWizardBack()
		{
			// Always returns true, so going back is never blocked. For an existing package the
			// wizard jumps to the "Package" page instead of the default previous step.
			base.ClearMessages();
			if( PackagePage.m_bPkgExisting )
			{
				base.ParentWebWizard.NextActivePage = "Package";
			}

			return true;	// switch page
		}

		/// <summary>
		/// OnWizardNext returns a boolean.
		/// If true we move to the next page.
		/// If false, we do not move to the next page.
		/// </summary>
		/// <returns></returns>
		protected bool OnWizardNext()
		{				
			// Navigation forward succeeds only when DoValidations finds no errors.
			base.ClearMessages();
			return DoValidations();
		}

		/// <summary>
		/// Doing Task Validation
		/// If there is no valid task, we return...
		/// </summary>
		/// <returns>True or False depending if there is a validation error</returns>
		private bool DoValidations()
		{
			// Errors from the run options control, the removal control and the picker go into one
			// list so that the user sees them all at once. Each is shown as a critical error, and
			// false keeps the wizard on this step.
			StringCollection scErrors = new StringCollection();
			ctrlRunOptions.Validate(scErrors);
			ctrlTaskRemovalAvailability.Validate(scErrors);
			if (collectionPicker.SelectedCollections.Count <= 0)
			{
				scErrors.Add(wizSVCollectionResMgr.GetString("errNoCollection"));
			}

			if (scErrors.Count > 0)
			{
				foreach (string errMsg in scErrors)
					AddMessage(errMsg, Brareza.NS.UI.Controls.MessageType.CriticalError);

				ShowMessages();
				return false;
			}

			return true;
		}
		
		
		/// <summary>
		/// Need to pull out the localized text from the resource file
		/// </summary>
		private void InitializeButtonProperties()
		{
			// Initialize Wizard Message and Title
			base.WizardNext.RequiresPostBack = true;
			// All three buttons post back, so SavePage and the navigation handlers run on the
			// server for each.
			base.WizardBack.RequiresPostBack = true; 
			base.WizardFinish.RequiresPostBack = true;

			//Give names of the methods to the OnClientClick
			base.WizardNext.OnClientClick = "OnWizardNext";
			base.WizardBack.OnClientClick = "OnWizardBack";
			//Now set the Finish Text
			base.WizardFinish.InnerHTML = wizSVCollectionResMgr.GetString("FinishButtonText");
			base.ParentWebWizard.WizardSubTitle = wizSVCollectionResMgr.GetString("WizardSubTitle");
			base.ParentWebWizard.WizardTitle = wizSVCollectionResMgr.GetString("WizardTitle");
			// The progress text format is picked from four resource keys by two flags: whether the
			// package already exists and whether the wizard is in Advanced mode.
			if (PackagePage.m_bPkgExisting)
			{
				if (base.ParentWebWizard.WizardMode == WizardMode.Advanced)
				{
					base.ParentWebWizard.ProgressDisplayFormat = wizSVCollectionResMgr.GetString("lblExistingProgressFormatForAdvMode");	
				}
				else
				{
					base.ParentWebWizard.ProgressDisplayFormat = wizSVCollectionResMgr.GetString("lblExistingProgressFormat");
				}
			}
			else
			{
				if (base.ParentWebWizard.WizardMode == WizardMode.Advanced)
				{
					base.ParentWebWizard.ProgressDisplayFormat = wizSVCollectionResMgr.GetString("lblProgressFormatNewPackageForAdvMode");
				}
				else
				{
					base.ParentWebWizard.ProgressDisplayFormat = wizSVCollectionResMgr.GetString("lblProgressFormatNewPackage");
				}
			}
			base.WizardBack.InnerHTML = wizSVCollectionResMgr.GetString("Back");
			base.WizardCancel.InnerHTML = wizSVCollectionResMgr.GetString("Cancel");
			// Runs after the FinishButtonText assignment above, so the Finish button shows the
			// "Finish" resource text.
			base.WizardFinish.InnerHTML = wizSVCollectionResMgr.GetString("Finish");
			base.WizardNext.InnerHTML = wizSVCollectionResMgr.GetString("Next");
		}


		/// <summary>
		/// create the schedule xml based on user selection and save it in the task xml
		/// </summary>
		private void GenerateClientScheduleXml()
		{
			// Starts from the control's schedule XML when scheduling is on and the XML is
			// non-empty; otherwise from an empty Schedule element.
			string xmlSchedule = "";
			XmlDocument xmlScheduleDoc = new XmlDocument();
			XmlElement xmlelemASAP = null;

			//look for the recurrence rule info in the left pane
			if (!ctrlRunOptions.Schedule)
			{
				xmlSchedule = "<Schedule/>";
			}
			else
			{
				xmlSchedule = ctrlRunOptions.ScheduleXml.Length > 0 ? ctrlRunOptions.ScheduleXml : "<Schedule/>";
			}
			xmlScheduleDoc.LoadXml(xmlSchedule);

			// we have to add or remove the ASAP trigger from the schedule
			xmlelemASAP = (XmlElement)xmlScheduleDoc.SelectSingleNode(@"//Trigger[ @Type = ""-1"" ]");

			// Adds or removes that trigger so the XML matches the ASAP flag. For example, ASAP on
			// with scheduling off produces <Schedule><Trigger Type="-1" Description="As soon as
			// possible" /></Schedule>.
			if (ctrlRunOptions.ASAP && xmlelemASAP == null)
			{
				// asap = true but no ASAP trigger present, so add one
				xmlelemASAP = xmlScheduleDoc.CreateElement("Trigger");
				xmlelemASAP.SetAttribute("Type", "-1");
				xmlelemASAP.SetAttribute("Description", "As soon as possible");	// client literal
				// A new trigger is appended to the root element, not to the parent of any other
				// trigger.
				xmlScheduleDoc.DocumentElement.AppendChild(xmlelemASAP);
			}
			if (!ctrlRunOptions.ASAP && xmlelemASAP != null)
			{
				// asap = false but ASAP trigger present, so remove it
				xmlelemASAP.ParentNode.RemoveChild(xmlelemASAP);
			}
			// The result replaces m_strClientScheduleXml, which Page_Load hands back to the run
			// options control.
			m_strClientScheduleXml = xmlScheduleDoc.OuterXml;
		}

		/// <summary>
		/// Creates a collection holding the computers selected in the container page.
		/// </summary>
		/// <returns>The guid of the new collection, or Guid.Empty when no computer was added</returns>
		private Guid CreateNewCollectionForResources()
		{
			// Creates a new item of the class identified by this guid and casts it to
			// ResourceCollection; when creation yields null, no collection is made and Guid.Empty
			// is returned.
			ResourceCollection newCollection = (ResourceCollection) Item.CreateInstance(new Guid("{B8B666E1-FED3-4482-8D5A-0895658317B2}"));
			string strNames = string.Empty;
			if (newCollection != null)
			{
				newCollection.IsManualUpdate = false;
				// The collection is marked hidden and updated automatically, since it only exists
				// to hold the selected computers.
				newCollection.ItemAttributes |= ItemAttributes.Hidden;

				IItem item;
				// Only items that resolve to a ComputerResource are added. Each one is included,
				// referenced, and its name appended to a comma-separated list that later goes into
				// the collection name.
				foreach (Guid guid in ContainerPage.Computer)
				{
					item = Item.GetItem(guid);
					if (item != null && item is ComputerResource)
					{
						if (strNames.Equals(string.Empty))
							strNames = item.Name;
						else
							strNames = strNames + "," + item.Name;
						newCollection.IncludeResources.Add(guid);
						newCollection.References.Add(new ItemReference(guid, "collectionforresource", default(ItemReferenceType)));
					}
				}

				// Item guids from the Container page are filtered the same way as the computer
				// list.
				foreach (Guid guid in ContainerPage.ItemGuids)
				{
					item = Item.GetItem(guid);
					if (item != null && item is ComputerResource)
					{
						if (strNames.Equals(string.Empty))
							strNames = item.Name;
						else
							strNames = strNames + "," + item.Name;
						newCollection.IncludeResources.Add(guid);
						newCollection.References.Add(new ItemReference(guid, "collectionforresource", default(ItemReferenceType)));
					}
				}

				// single resource selection
				if (!ContainerPage.ResourceGuid.Equals(System.Guid.Empty))
				{
					Guid resourceGuid = ContainerPage.ResourceGuid;
					item = Item.GetItem(resourceGuid);
					if (item != null && item is ComputerResource)
					{
						if (strNames.Equals(string.Empty))
							strNames = item.Name;
						else
							strNames = strNames + "," + item.Name;
						newCollection.IncludeResources.Add(resourceGuid);
						newCollection.References.Add(new ItemReference(resourceGuid, "collectionforresource", default(ItemReferenceType)));
					}
				}

				// keep the collection name within its length limit
				if (strNames.Length > 250)
				{
					// A list over 250 characters is cut to 245, then back to the last comma so no
					// name is split, and "..." is added. For example, a 300-character list ends up
					// at most 247 characters.
					strNames = strNames.Substring(0, 245);
					strNames = strNames.Substring(0, strNames.LastIndexOf(","));
					strNames += "...";
				}

				// The localized format string decides where the name list goes in the collection
				// name.
				newCollection.Name = string.Format(wizSVCollectionResMgr.GetString("CollectionNameFormat"), strNames);
				// The collection is created, saved and announced with a change message before the
				// emptiness check below.
				newCollection.Create(Brareza.SV.Constants.Guids.Product);
				newCollection.Save();

				ResourceCollectionChangedMessage msgChanged = new ResourceCollectionChangedMessage();
				msgChanged.CollectionGuid = newCollection.Guid;
				msgChanged.Raise();

				// A collection with no computers is deleted again, and the caller gets Guid.Empty.
				if (newCollection.IncludeResources.Count > 0)
				{
					return newCollection.Guid;
				}
				newCollection.Delete();
				return System.Guid.Empty;
			}
			return System.Guid.Empty;
		}

		/// <summary>
		/// Loaded lazily once per page instance. The Container step's persisted state is filled in
		/// by the wizard's LoadPage, and later reads reuse the same object.
		/// </summary>
		public wizSVContainer ContainerPage
		{
			get
			{
				if (m_pageContainer == null)
				{
					// First time
					m_pageContainer = new wizSVContainer();
					base.LoadPage("Container", (PersistablePage) m_pageContainer);
					return m_pageContainer;
				}
				else
					return m_pageContainer;
			}
		}

		private wizSVContainer		m_pageContainer;
		/// <summary>
		/// Works like ContainerPage, but for the "Package" step. It supplies m_AdvItem to the run
		/// options control and m_bPkgExisting to the navigation and title logic.
		/// </summary>
		public wizSVPackage PackagePage
		{
			get
			{
				if (m_pagePackage == null)
				{
					// First time
					m_pagePackage = new wizSVPackage();
					base.LoadPage("Package", (PersistablePage) m_pagePackage);
					return m_pagePackage;
				}
				else
					return m_pagePackage;
			}
		}

		protected System.Web.UI.WebControls.Label lblTitle;

        protected System.Web.UI.WebControls.CheckBox CheckBox2;

		protected System.Web.UI.WebControls.CheckBox Checkbox3;

		protected System.Web.UI.WebControls.CheckBox Checkbox4;

		protected System.Web.UI.WebControls.CheckBox Checkbox6;

		protected System.Web.UI.WebControls.CheckBox Checkbox7;

		protected System.Web.UI.WebControls.CheckBox Checkbox8;

		protected System.Web.UI.WebControls.ImageButton Imagebutton2;

		protected System.Web.UI.WebControls.Panel Panel1;
		
		protected wizSVPackage pgWelcome;

		/// <summary>
		/// Set from the current UI culture on each Page_Load.
		/// </summary>
		protected System.Globalization.CultureInfo m_cultureCurrent;

		protected System.Web.UI.WebControls.Label lblAppliesToCollection;

		protected Brareza.NS.UI.Controls.CollectionPickerCtrl collectionPicker;	

#region properties
		protected System.Web.UI.WebControls.Label lblScheduleTitle;
		protected System.Web.UI.WebControls.Label lblCollectionTitle;
		protected System.Web.UI.WebControls.Label lblRequiredField;
		
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnScheduleDescription;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnBeginDate;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnFromDate;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnToDate;

		/// <summary>
		/// Fields tagged Persist(Scope.Server) are this page's state between requests. SavePage
		/// writes them, and Page_Load and Page_PreRender read them back into the controls.
		/// </summary>
		[Persist(Scope.Server)] public GuidCollection SourceCollectionGUID = new GuidCollection();
		/// <summary>
		/// True when the manual option was chosen. It decides which SavePage branch filled the run
		/// fields and which option Page_PreRender selects.
		/// </summary>
		[Persist(Scope.Server)] public bool m_boolScheduledManual;
		[Persist(Scope.Server)] public bool m_boolRunSchedule;
		[Persist(Scope.Server)] public bool m_boolAllowIndependantExecution;
		[Persist(Scope.Server)] public bool m_boolNotifyWhenAvailableSchedule;
		[Persist(Scope.Server)] public bool m_boolNotifyWhenAvailableManual;
		[Persist(Scope.Server)] public bool m_boolNotifyBeforeExecution;
		[Persist(Scope.Server)] public bool m_boolWakeOnLAN;
		[Persist(Scope.Server)] public bool m_boolSnapshot;
		[Persist(Scope.Server)] public bool m_boolTickle;
		/// <summary>
		/// Set to 0 for manual tasks; for scheduled tasks it is parsed from the control's text.
		/// </summary>
		[Persist(Scope.Server)] public int m_iMaximumExecutionDeferral;
		[Persist(Scope.Server)] public bool m_boolRequiresUserActivation;
		[Persist(Scope.Server)] public bool m_boolScheduleASAP;
		[Persist(Scope.Server)] public bool m_boolASAP;
		[Persist(Scope.Server)] public bool m_boolSchedule;
		[Persist(Scope.Server)] public bool m_boolSceduleOnly;
		
		[Persist(Scope.Server)] public bool m_boolDateTimeFormat;
		/// <summary>
		/// Both dates travel to the browser through tbHdnFromDate and tbHdnToDate and come back
		/// through the same fields in SavePage.
		/// </summary>
		[Persist(Scope.Server)] public DateTime m_dtFromDateTime;
		[Persist(Scope.Server)] public DateTime m_dtToDateTime;

		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHidden;
		#region Do not change field or method names in the following section
		/// <summary>
		/// Holds the schedule XML built by GenerateClientScheduleXml, or an empty Schedule element
		/// for manual tasks.
		/// </summary>
		[Persist(Scope.Server)] public string m_strClientScheduleXml; 
		[Persist(Scope.Server)] public string m_strClientScheduleDescription; 
		/// <summary>
		/// Mirrors the removal control's Until value in both SavePage branches and is written back
		/// in Page_Load.
		/// </summary>
		[Persist(Scope.Server)] public int	m_intExpiresOn;
        [Persist(Scope.Server)]public bool m_boolTaskRemoval;
        [Persist(Scope.Server)]public string m_strUntilSelected;
		#endregion

		#endregion
		
		protected Brareza.SV.Web.Controls.ctrlRunOptions ctrlRunOptions;

		protected Brareza.SV.Web.Controls.ctrlTaskRemovalAvailability ctrlTaskRemovalAvailability;

		protected System.Web.UI.WebControls.Label lblNameMandatory;

		protected bool m_bPkgExisting = false;
		
		/// <summary>
		/// Every localized label, message and button text on this page is looked up through this
		/// manager, keyed by this page's type.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx wizSVCollectionResMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(wizSVCollectionSchedule1));
		
	}
}
