/*
 * Edits the general settings of a software-delivery advertisement hosted on an SVTaskUI page:
 * name, description and priority, package and program, target collections, run options and the
 * validity period. Page_Load takes the item from the parent page into m_advItem on every request.
 * On the first request, Page_PreRender copies the item into the child controls through
 * LoadAdvertisement; on every request it then applies permissions in UpdateUI and rebuilds the
 * package and program links. Postback handlers change the package (LoadPackage, LoadPrograms) or
 * trim the collection selection. SetAdvertisement writes the controls back into a task item after
 * CheckMandatory passes. The hidden tbPackageGuid field and the text of lnkSelectPackage together
 * carry the package choice across requests.
 */
namespace Brareza.SV.Web.Controls 
{
	using System;
	using System.Web;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Resources;
	using System.Data;
	using System.Text;
	using System.Reflection;
	using System.Xml;

	using Brareza.NS;
	using Brareza.NS.Exceptions;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Logging;
	using Brareza.NS.Security;
	using Brareza.NS.UI;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.StandardItems;
	using Brareza.NS.StandardItems.SoftwareDelivery;
	using Brareza.Common;
	using Brareza.Common.UI;
	using Brareza.SV.Tasks;
	using Brareza.SV.Constants;
	using Brareza.SV.Utilities;
	using Brareza.SV.Resources;
	using NS_UI = Brareza.NS.UI;
	

	/// <summary>
	///		advGeneral allows the user to define the basic atributes of an Advertisement 
	/// </summary>
	public abstract class advGeneral : UserControl
	{
		/// <summary>
		/// Every label, menu entry and error message comes from this manager. CheckMandatory and
		/// UpdateUI treat lnkSelectPackage showing the "lnkSelectPackage" string as meaning no
		/// package has been chosen.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(advGeneral));

		protected DropDownList ddProgramName;
		
		protected Label lblAppliesToCollection;
		protected Label lblProgramName;
		protected Label lblSchedulingOptions;
		
		protected HyperLink lnkShowProgram;
		
		protected CollectionPickerCtrl collectionPicker;

		protected NavigationCtrl navControl;

		protected PolicyEnabledCtrl policyEnabledCtrl;

		protected Label lblPackagePicker;

		protected LinkButton lnkSelectPackage;
		protected ImageButton imgSelectPackage;

		/// <summary>
		/// Holds the chosen package guid as text across postbacks. LoadPrograms, LoadPackage and
		/// SetAdvertisement parse it with new Guid, so it is reset to Guid.Empty's string rather
		/// than left blank; text that is not a guid makes SetAdvertisement throw.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbPackageGuid;
		
		protected HyperLink lnkShowPackage;
		
		protected ctrlRunOptions ctrlRunOptions;
		protected ctrlTaskRemovalAvailability ctrlTaskRemovalAvailability;
		
		// For Name & Description
		protected ctrlNameDescription ctrlNameDesc;

		protected TextBox hndRetText;

		/// <summary>
		/// Set in Page_Load on every request. LoadAdvertisement, LoadPackage and PackageProgramLink
		/// dereference it, so if the page has no advertisement, Page_PreRender's try block fails
		/// and only writes to the event log.
		/// </summary>
		private SVTask m_advItem = null;

		/// <summary>
		/// Runs through the Init handler attached in InitializeComponent and sets only static text,
		/// URLs and client script, none of which depends on the item.
		/// </summary>
		private void Page_Init( object sender, System.EventArgs e )
		{
			// Localize the control
			lblAppliesToCollection.Text = m_resMgr.GetString(			"lblAppliesToCollection" );
			lblProgramName.Text			= m_resMgr.GetString(			"lblProgramName" );
			lnkShowPackage.Text			= m_resMgr.GetString(			"lnkShowPackage" );
			lnkShowProgram.Text			= m_resMgr.GetString(			"lnkShowProgram" );
			lblSchedulingOptions.Text	= m_resMgr.GetString(			"lblSchedulingOptions" );

			//Localize the Package/Edit pickerControl
			lblPackagePicker.Text		= m_resMgr.GetString(			"lblPackageName" );
			lnkSelectPackage.Text		= m_resMgr.GetString(			"lnkSelectPackage" );
			imgSelectPackage.ImageUrl	= string.Format( "{0}/icn20Edit.gif", PathService.GetBrarezaImagesVirtualDir() );

			// Attach events for the control
			lnkSelectPackage.Attributes.Add( "onclick", "javascript:lnkSelectPackage_Click();" );
			imgSelectPackage.Attributes.Add( "onclick", "javascript:lnkSelectPackage_Click();" );
			
			// Localize the control
			ddProgramName.AccessKey		= UIUtilities.GetAccessKey(		lblProgramName.Text );
			lnkSelectPackage.AccessKey	= UIUtilities.GetAccessKey(		lblPackagePicker.Text );

			// Configure the collections picker
			collectionPicker.NoCollectionsString = m_resMgr.GetString(	"collpickerNoCollections" );
			// Any click in the collection picker marks the page dirty on the client before any
			// server round trip.
			collectionPicker.Attributes.Add( "onclick", "javascript:PageDirtyCtrl_SetDirty(true);" );	
			
			ctrlNameDesc.HideRequiredFieldStar = false;
		}

		/// <summary>
		/// InitializeComponent must run before base.OnInit, because base.OnInit raises Init; in the
		/// reverse order, Page_Init would never run.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.lnkSelectPackage.Click		+= new System.EventHandler( this.lnkSelectPackage_Click );
			this.imgSelectPackage.Click		+= new System.Web.UI.ImageClickEventHandler( this.imgSelectPackage_Click );
			this.collectionPicker.Change	+= new System.EventHandler( this.collectionPicker_Change );
			this.Load						+= new System.EventHandler( this.Page_Load );
			this.Init						+= new System.EventHandler( Page_Init );
			this.PreRender					+= new System.EventHandler( this.Page_PreRender );
		}

		/// <summary>
		/// Both permission properties cast Page to SVTaskUI, so the control only works on that page
		/// type; on any other page the cast throws InvalidCastException.
		/// </summary>
		public bool HaveWritePermission
		{
			get { return ((SVTaskUI)Page).HaveWritePermission; }
		}
		public bool HaveApplyToColPermission
		{
			get { return ((SVTaskUI)Page).HaveApplyToColPermission; }
		}
		
		/// <summary>
		/// The UI modes are set on every request. The dropdown reset and the schedule and policy
		/// copies happen only on the first request. Any failure is shown as a page message prefixed
		/// with the "errGeneralTab" text.
		/// </summary>
		private void Page_Load( object sender, System.EventArgs e )
		{

			ctrlTaskRemovalAvailability.TaskUIMode = UIMode.Advertisement;
			ctrlNameDesc.PageUIMode = UIMode.Advertisement;

			try
			{
				if( !IsPostBack )
				{
					//only show priority in advertisement mode
					ctrlNameDesc.ShowPriority=true;

					// Runs before m_advItem is fetched; LoadAdvertisement in PreRender later
					// overwrites the hidden guid it resets.
					SetupDDLBs();
				}

				// ** 3. set UI based on object properties
				
				// Get/retrieve the advertisement object from the parent page
				m_advItem = ((SVTaskUI)Page).Advertisement;

				// Establish item-defined properties
				if( m_advItem != null )
				{
					ctrlRunOptions.TaskItem = m_advItem;
					ctrlRunOptions.TaskUIMode = UIMode.Advertisement;
					ctrlRunOptions.RunMode = RunOption.Scheduled;		// init Run Options to _not_ show "the manual option"
					if( !IsPostBack )
					{
						// Only on the first request: on postbacks, the run-options and policy
						// controls keep what was posted, and copying from the item again would
						// discard those edits.
						ctrlRunOptions.ScheduleXml = m_advItem.ClientScheduleXml;
						policyEnabledCtrl.Policy = m_advItem;

					}
				}
			}
			catch(Exception ex)
			{
				((SVTaskUI)Page).SetMessage( 
					string.Format("{0}: {1}", m_resMgr.GetString("errGeneralTab"), ex.Message), false );
			}
		}

		/// <summary>
		/// PreRender runs after the postback event handlers, so UpdateUI and the links reflect any
		/// package change made by LoadPackage in the same request. Errors go only to the event log.
		/// </summary>
		private void Page_PreRender( object sender, System.EventArgs e )
		{
			// Populate all dropdown lists, set the controls
			try
			{		
				ctrlNameDesc.NameLText			= m_resMgr.GetString(		"lblName" );
				ctrlNameDesc.DescriptionLText	= m_resMgr.GetString(		"lblDescription" );

				// LoadAdvertisement overwrites every field from the stored item, so it runs only
				// on the first request.
				if( !IsPostBack )
					LoadAdvertisement();

				UpdateUI();

				// Rebuilt on every request because tbPackageGuid can change during a postback.
				PackageProgramLink();
			}
			catch( Exception ex )
			{
				EventLog.ReportError( ex.Message );
			}
		}

		/// <summary>
		/// 	Click event handler for lnkShowPackage. Refresh page with new scriptGuid
		/// </summary>
		private void lnkShowPackage_Click(object sender, EventArgs e)
		{
			// new Guid throws if TabGuid or TreeGuid is missing or malformed. The dirty flag is
			// then cleared and navControl opens the package named by tbPackageGuid under the
			// collection tab and tree.
			Guid tabGuid = new Guid( Request.QueryString["TabGuid"] );
			Guid treeGuid = new Guid( Request.QueryString["TreeGuid"] );

			((SVTaskUI)Page).pageDirtyCtrl.Dirty = false;
			
			navControl.Navigate( navControl.NSConsoleGuid, navControl.CollectionTabGuid, navControl.CollectionTreeGuid,
				new Guid( tbPackageGuid.Value ), "", "" );
		}
		
		private void lnkShowProgram_Click( object sender, EventArgs e )
		{
			// Same as the package handler, except that the extra argument opens the programs tab
			// with the guid currently selected in the dropdown.
			Guid tabGuid = new Guid( Request.QueryString["TabGuid"] );
			Guid treeGuid = new Guid( Request.QueryString["TreeGuid"] );

			((SVTaskUI)Page).pageDirtyCtrl.Dirty = false;
			
			navControl.Navigate( navControl.NSConsoleGuid, navControl.CollectionTabGuid, navControl.CollectionTreeGuid,
				new Guid( tbPackageGuid.Value ), "", string.Format( "tab=programs&programGuid={0}", ddProgramName.SelectedValue ) );
		}
		/// <summary>
		/// Reads whatever guid the hidden field posted and reloads the package name and program
		/// list from it.
		/// </summary>
		private void lnkSelectPackage_Click( object sender, EventArgs e )
		{
			LoadPackage();
		}

		/// <summary>
		/// Checks the ApplySoftwareDeliveryTasks permission against the selected collections. If
		/// the set returned by Check differs from the selection, the selection is replaced by that
		/// set and an alert is queued; a null result counts as an empty set. Example: selection {A,
		/// B}, Check returns {A}; the picker now holds {A} and the errCollectionRollout alert is
		/// shown.
		/// </summary>
		private void collectionPicker_Change( object sender, EventArgs e )
		{		
			try
			{
				// do policy rollout checking here
				Guid policyApplySWDGuid = new Guid( SecurityPermissionConstant.ApplySoftwareDeliveryTasksGuid );
				ItemPermissionAccess itemPermAcces = SecurityActivator.CreateItemPermissionAccess( policyApplySWDGuid ); 
								
				ItemPermission itemPermRoll = new ItemPermission( itemPermAcces, collectionPicker.SelectedCollections );
				GuidCollection guidCollection = null;
				guidCollection = itemPermRoll.Check();
			
				if( guidCollection == null )
				{		
					guidCollection = new GuidCollection();
				}
				
				if( ! ( guidCollection.Equals( collectionPicker.SelectedCollections ) ) )
				{
					collectionPicker.SelectedCollections = guidCollection;
					
					// The script block is registered under a fixed key, so the alert is added at
					// most once per request.
					string	jsErrorMessage = "<script language=\"javascript\">" + "alert(\"{0}\");" + "</script>";
					Page.RegisterClientScriptBlock( "errCollectionRollout", string.Format(jsErrorMessage, m_resMgr.GetString("errCollectionRollout")));
				}
				// The page message is cleared only while at least one collection remains selected.
				if(collectionPicker.SelectedCollections.Count > 0)
				{
					((SVTaskUI)Page).ClearMessage();				
				}

			}
			catch( Exception ex )
			{
				// The log entry is tagged with the class and method name found by reflection; the
				// user sees only the generic general-tab error.
				EventLog.ReportError( ex.Message, string.Format( "{0}.{1}",
					System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name,
					System.Reflection.MethodBase.GetCurrentMethod().Name ) );
				((SVTaskUI)Page).SetMessage( m_resMgr.GetString("errGeneralTab"), false );
			}
		}

		/// <summary>
		/// 	Click event handler for imgSelectPackage
		/// </summary>
		private void imgSelectPackage_Click(object sender, ImageClickEventArgs e)
		{
			LoadPackage();
		}

		/// <summary>
		/// Runs on the first request only. It stores the empty guid's string form so that later
		/// parses of the hidden field succeed before any package is chosen.
		/// </summary>
		private void SetupDDLBs()
		{
			ctrlNameDesc.SetupDDLBs();
			//priority loaded in loadAdvertisement

			// Reset the Executable hidden guid
			tbPackageGuid.Value	= Guid.Empty.ToString();
		}

		/// <summary>
		/// Copies m_advItem into all child controls in this order: name and priority, package and
		/// program, collections, run options, then removal and validity. It needs a non-null
		/// m_advItem, so it depends on Page_Load having run first.
		/// </summary>
		public void LoadAdvertisement()
		{
			ctrlNameDesc.Name = m_advItem.Name;
			ctrlNameDesc.Description = m_advItem.Description;
			ctrlNameDesc.ShowPriority=true;

			// Priority
			short advPriority = m_advItem.Priority;
			// Maps the item's priority constants onto the control's enum. Any other stored value
			// is shown as Normal, and SetAdvertisement will then save Normal's value.
			switch ( advPriority )
			{
				case AdvertisementItem.Priorities.High:
					{
						ctrlNameDesc.Priority = (int )ctrlNameDescription.Priorities.High;
						break;
					}
				case AdvertisementItem.Priorities.AboveNormal:
					{
						ctrlNameDesc.Priority = (int )ctrlNameDescription.Priorities.AboveNormal;
						break;
					}
				case AdvertisementItem.Priorities.Normal:
					{
						ctrlNameDesc.Priority = (int )ctrlNameDescription.Priorities.Normal;
						break;
					}
				case AdvertisementItem.Priorities.Low:
					{
						ctrlNameDesc.Priority = (int )ctrlNameDescription.Priorities.Low;
						break;
					}
				default:
 					{
						ctrlNameDesc.Priority = (int )ctrlNameDescription.Priorities.Normal;
						break;
					}
			}

			
			// Package Dropdownlist
			ddProgramName.Items.Clear();
			
			// ** 1. Set Package
			PackageItem exec = null;
			// The package is found through the program guid. Any lookup failure is swallowed and
			// leaves exec null, which leads to the not-found branch below.
			try
			{
				if( m_advItem.ProgramGuid.Equals( Guid.Empty ) == false )
					exec = Item.GetItem( SWDSupport.DeterminePackageGuid( m_advItem.ProgramGuid) ) as PackageItem;
			}
			catch( Exception ){}
			if ( exec != null )	/* Program already exists in db */
			{
				lnkSelectPackage.Text		= exec.Name.ToString();
				tbPackageGuid.Value			= exec.Guid.ToString();
				PackageProgramLink();
				
				// ** 2. Set Program
				LoadPrograms();
				// If the saved program is not among the package's programs, a "no program" entry
				// with the empty guid is put first. This is skipped when the list is already the
				// single empty-guid placeholder from LoadPrograms, which avoids a duplicate.
				// Example: three real programs give a placeholder plus three entries; the lone
				// placeholder stays alone. errNoProgram is shown in both cases.
				ListItem item = ddProgramName.Items.FindByValue( m_advItem.ProgramGuid.ToString() );
				if( item != null )
					ddProgramName.SelectedIndex = ddProgramName.Items.IndexOf( item );
				else
				{
					if ( (ddProgramName.Items.Count != 1)
						|| ( ( ddProgramName.Items.Count == 1 ) && ( ddProgramName.Items[0].Value != Guid.Empty.ToString() ) ) )
					{
						ddProgramName.Items.Insert( 0, new ListItem( m_resMgr.GetString( "mnuNoProgram" ), 
							                                Guid.Empty.ToString() ) );
						
						ddProgramName.SelectedIndex = 0;
					}
					((SVTaskUI)Page).SetMessage( m_resMgr.GetString( "errNoProgram"), false );
				}
			}
			else	/* Brand new program */
			{
				//if guid's are empty then edit package was clicked but no package was selected in the picker
				if( m_advItem.ProgramGuid.Equals( Guid.Empty ) )
				{
					// An empty ProgramGuid means a new advertisement and shows the "new"
					// placeholders without an error. A non-empty guid whose package cannot be
					// loaded gets the errPkgNotFound message. In both cases the empty-guid program
					// entry makes CheckMandatory reject a save until a real program is chosen.
					lnkSelectPackage.Text		= m_resMgr.GetString( "mnuNoPackageNewAdv" );
					tbPackageGuid.Value			= Guid.Empty.ToString();
					ddProgramName.Items.Insert( 0, new ListItem( m_resMgr.GetString( "mnuNoProgramNewAdv" ), 
						Guid.Empty.ToString() ) );
					ddProgramName.SelectedIndex = 0;
				}
					// else the package/program is not found
				else
				{
					lnkSelectPackage.Text		= m_resMgr.GetString( "mnuNoPackage" );
					tbPackageGuid.Value			= Guid.Empty.ToString();
					ddProgramName.Items.Insert( 0, new ListItem( m_resMgr.GetString( "mnuNoProgram" ), 
						Guid.Empty.ToString() ) );
					ddProgramName.SelectedIndex = 0;			
					((SVTaskUI)Page).SetMessage( m_resMgr.GetString( "errPkgNotFound"), false );
					policyEnabledCtrl.Policy = m_advItem;
				}
			}
			
			// ** 3. Set collection picker
			GuidCollection srcCollections = new GuidCollection();
			// The picker receives the child guids of the item's collection references;
			// SetAdvertisement rebuilds those references from the picker.
			foreach( ItemReference item in m_advItem.AppliesToCollections )
				srcCollections.Add( item.ChildItemGuid );
			collectionPicker.SelectedCollections = srcCollections;



			//runOptions

			if(! ctrlRunOptions.Schedule)
			{
				// Shown when the run-options control reports no schedule.
				ctrlRunOptions.Schedulelink.InnerText = m_resMgr.GetString("msgNoScheduleDefined");
			}

			//  if the only ASAP option is enabled (not schedule or manual option) then 
			//  disable the manual option and enable the schedule option.
			if(m_advItem.AppliesToCollections.Count > 0)
			{
				//  if collections exist, choose either schedule if asap or schedule is true, else choose manual.
				ctrlRunOptions.ScheduledOption = ctrlRunOptions.ASAP || ctrlRunOptions.Schedule;
				// Manual is always the inverse of Scheduled, so exactly one of the two is set.
				// Example: with collections present, ASAP false and Schedule false give Manual;
				// with either one true, they give Scheduled.
				ctrlRunOptions.ManualOption = !ctrlRunOptions.ScheduledOption;
			}
			else
			{
				// if no collections, force schedule and asap
				ctrlRunOptions.ScheduledOption = true;
				ctrlRunOptions.ManualOption = ! ctrlRunOptions.ScheduledOption; 
				ctrlRunOptions.ASAP = true; 
			}
			
			// And finally:
			{
				// The item stores one value each for the notify and warn flags, so the same values
				// feed both the scheduled and the manual checkboxes. SetAdvertisement reads them
				// back only from the mode that is selected.
				ctrlRunOptions.UserCanRun		= m_advItem.AllowIndependentExecution;
			
				ctrlRunOptions.NotifyAvailableSched	= m_advItem.NotifyWhenAvailable;
				ctrlRunOptions.WarnBeforeRunningSched = m_advItem.NotifyBeforeExecution;
				ctrlRunOptions.MaximumDeferral  = m_advItem.MaximumExecutionDeferral.ToString();
				ctrlRunOptions.UserMustActivate = m_advItem.RequiresUserActivation;
				// ScheduleOnly is always the opposite of ScheduleASAP, which mirrors
				// AllowScheduleRetry.
				ctrlRunOptions.ScheduleASAP = m_advItem.AllowScheduleRetry;
				ctrlRunOptions.ScheduleOnly = ! ctrlRunOptions.ScheduleASAP;
				
				ctrlRunOptions.NotifyAvailableManual = m_advItem.NotifyWhenAvailable;
				ctrlRunOptions.WarnBeforeRunningManual = m_advItem.NotifyBeforeExecution;
			}

			// New remove
			ctrlTaskRemovalAvailability.Remove	= m_advItem.RemoveAfterRun;
						
			// Run Options tab
			ctrlRunOptions.Snapshot= m_advItem.Snapshot;

			// Task Removal & Availability
			if( ( m_advItem.ValidPeriodFlags & ValidPeriodFlags.StartDate) == ValidPeriodFlags.StartDate )
			{
				// The start date is shown only when the StartDate bit is set; otherwise ValidFrom
				// is off and today is shown. SetAdvertisement always sets that bit, so an item
				// saved here reloads with ValidFrom on.
				ctrlTaskRemovalAvailability.ValidFrom			= true;
				ctrlTaskRemovalAvailability.dtStartDate.Value	= m_advItem.ValidPeriodStart;
			}
			else
			{
				ctrlTaskRemovalAvailability.ValidFrom			= false;
				ctrlTaskRemovalAvailability.dtStartDate.Value	= System.DateTime.Today;
			}

			{
				if((m_advItem.ValidPeriodFlags & ValidPeriodFlags.EndDate) == ValidPeriodFlags.EndDate)
				{
					// Until uses 1 for "ends on a date" and 0 for no end; SetAdvertisement treats
					// only 1 as having an end date.
					ctrlTaskRemovalAvailability.Until = 1;
					ctrlTaskRemovalAvailability.dtEndDate.Value = m_advItem.ValidPeriodEnd;
				}
				else
				{
					ctrlTaskRemovalAvailability.Until = 0;
				
					// Set End Date a year from the valid start date
					DateTime startDate = ctrlTaskRemovalAvailability.dtStartDate.Value;
					if( startDate < System.DateTime.Today )
						startDate = System.DateTime.Today;
					// The default end is one year after the start, or after today if the start is
					// in the past, at 23:59; for example a start of 10 March gives 10 March the
					// next year at 23:59. A start on 29 February gives 28 February of the
					// following year.
					ctrlTaskRemovalAvailability.dtEndDate.Value = startDate.Date.AddYears( 1 ).AddHours( 23 ).AddMinutes( 59 );
				}
				// Copied as is; it decides whether the start and end values are read as UTC.
				ctrlTaskRemovalAvailability.UTC = m_advItem.ValidDatesAreUTC;

				// Wake on Lan and Tickle checkboxes
				ctrlRunOptions.WakeOnLAN = m_advItem.WakeOnLAN;
				ctrlRunOptions.Tickle = m_advItem.Tickle;
			}
			
		} // LoadAdvertisement


		/// <summary>
		/// Copies the panel's values into advItem; CheckMandatory runs first and throws an
		/// BrireRenException before any field is changed if a required value is missing.
		/// </summary>
		public void SetAdvertisement( ref SVTask advItem )
		{
			// Check for mandatory entries
			CheckMandatory();

			// These locals are used only in the scheduled branch below. The short.Parse and new
			// Guid calls that follow throw on malformed text after earlier fields have already
			// been assigned.
			string scheduleString="";
			XmlDocument srcDoc = new XmlDocument();
			XmlElement xmlTriggerNode = null;

			// Name / Description
			advItem.Name			= ctrlNameDesc.Name.Trim();
			// Name and description are stored trimmed, so surrounding spaces are not saved.
			advItem.Description	= ctrlNameDesc.Description.Trim();

			// Set enabled state
			advItem.Enabled = policyEnabledCtrl.PolicyEnabled;

			// Set Priority
			advItem.Priority		= short.Parse( ctrlNameDesc.PriorityValue );
			
			// Set Executables
			advItem.PackageGuid		= new Guid( tbPackageGuid.Value );

			// Set Program
			advItem.ProgramGuid = new Guid( ddProgramName.SelectedValue );

			// Set collections			
			advItem.AppliesToCollections.Clear();
			// The item's collection references were just cleared. Each selected guid is added back
			// as a DependentChild reference with the collection hint, so the saved set matches the
			// picker exactly.
			foreach( Guid guid in collectionPicker.SelectedCollections )
			{
				advItem.AppliesToCollections.Add( guid, AdvertisementItem.CollectionReferenceHint, ItemReferenceType.DependentChild );
			}
			
			// Run Options
			if(ctrlRunOptions.ScheduledOption)
			{
				advItem.AllowIndependentExecution	= ctrlRunOptions.UserCanRun;
			
				advItem.NotifyWhenAvailable	= ctrlRunOptions.NotifyAvailableSched;
				advItem.NotifyBeforeExecution	= ctrlRunOptions.WarnBeforeRunningSched;
				// MaximumDeferral is held as text in the control and parsed with int.Parse here;
				// LoadAdvertisement writes it back with ToString.
				advItem.MaximumExecutionDeferral= int.Parse( ctrlRunOptions.MaximumDeferral );

				advItem.RequiresUserActivation	= ctrlRunOptions.UserMustActivate;
				advItem.AllowScheduleRetry	= ctrlRunOptions.ScheduleASAP;

				// With no schedule, or empty schedule XML, the start is an empty Schedule element.
				// The ASAP trigger (Type -1) is then added or removed to match the ASAP checkbox.
				// Example: ASAP on with "<Schedule/>" gives <Schedule><Trigger Type="-1"
				// Description="As soon as possible" /></Schedule>.
				if(! ctrlRunOptions.Schedule)
				{
					scheduleString = "<Schedule/>";
				}
				else
					scheduleString = ctrlRunOptions.ScheduleXml.Length > 0 ? ctrlRunOptions.ScheduleXml : "<Schedule/>";
                
				
				srcDoc.LoadXml( scheduleString );
				// SelectSingleNode returns the first Trigger at any depth whose Type is -1; only
				// that node is removed when ASAP is off.
				xmlTriggerNode = (XmlElement) srcDoc.SelectSingleNode( "//Trigger[ @Type = \"-1\" ]" );

				if( ctrlRunOptions.ASAP && ( xmlTriggerNode == null ) )
				{
					xmlTriggerNode = srcDoc.CreateElement("Trigger");
					xmlTriggerNode.SetAttribute("Type","-1");
					xmlTriggerNode.SetAttribute("Description","As soon as possible");
					// The new trigger is appended directly under the root element.
					srcDoc.DocumentElement.AppendChild(xmlTriggerNode);
				}
				if( ! ctrlRunOptions.ASAP && ( xmlTriggerNode != null) )
				{
					xmlTriggerNode.ParentNode.RemoveChild(xmlTriggerNode);
				}
				advItem.ClientScheduleXml = srcDoc.DocumentElement.OuterXml;
				// The normalized XML is also written back to the control, so what is displayed
				// matches what was saved.
				ctrlRunOptions.ScheduleXml	= srcDoc.DocumentElement.OuterXml;
			}
			else
			{
				// then this is manual
				advItem.AllowIndependentExecution = true;
				// Manual mode ignores the scheduled settings: users may always run the task, there
				// is no deferral, no activation is required, retry is allowed and the schedule is
				// empty. Only the two manual notify checkboxes come from the user.
				advItem.NotifyWhenAvailable = ctrlRunOptions.NotifyAvailableManual;
				advItem.NotifyBeforeExecution = ctrlRunOptions.WarnBeforeRunningManual;
				advItem.MaximumExecutionDeferral = 0;
				advItem.RequiresUserActivation = false;

				// manual runs have no time schedule no need for asap
				advItem.ClientScheduleXml = "<Schedule/>";

				advItem.AllowScheduleRetry = true;
			}
			// New remove
			advItem.RemoveAfterRun		= ctrlTaskRemovalAvailability.Remove;
			
			// Wake on LAN and Tickle apply only to scheduled runs; manual mode stores both as
			// false.
			if(ctrlRunOptions.ScheduledOption)
			{
				// Wake on Lan and Tickle checkboxes
				advItem.WakeOnLAN = ctrlRunOptions.WakeOnLAN;
				advItem.Tickle = ctrlRunOptions.Tickle;
			}
			else
			{
				advItem.WakeOnLAN = false;
				advItem.Tickle = false;
			}

			// Remove / Availability
			advItem.ValidPeriodFlags = (ValidPeriodFlags)0;
			// The flags are rebuilt from zero, so StartDate is always set and the start value is
			// always stored. EndDate is added only when Until is 1; otherwise ValidPeriodEnd keeps
			// its previous value but is flagged off.
			advItem.ValidPeriodFlags |= ValidPeriodFlags.StartDate;
			advItem.ValidPeriodStart = ctrlTaskRemovalAvailability.dtStartDate.Value;

			if( ctrlTaskRemovalAvailability.Until == 1 )
			{
				advItem.ValidPeriodFlags |= ValidPeriodFlags.EndDate;
				advItem.ValidPeriodEnd = ctrlTaskRemovalAvailability.dtEndDate.Value;
			}
			m_advItem.ValidDatesAreUTC		= ctrlTaskRemovalAvailability.UTC;

			// Snapshot
			advItem.Snapshot			= ctrlRunOptions.Snapshot;
		} // SetAdvertisement

		/// <summary>
		/// Runs the child validations, then three checks of its own, each of which throws
		/// BrireRenException with a localized message. No package is detected by the link still
		/// showing its default text, and no program by an empty-guid selection. Collections are
		/// required only when the policy is enabled. The first check that fails stops the save.
		/// </summary>
		private void CheckMandatory()
		{
			// Check the general tab first
			ctrlNameDesc.CheckMandatory();

			//	New RunOptions
			ctrlRunOptions.Validate();	
			
			// New task Removal Override
			ctrlTaskRemovalAvailability.Validate();

			// Package (Advertisement Specific)
			if ( lnkSelectPackage.Text == m_resMgr.GetString( "lnkSelectPackage" ) )
				throw new BrireRenException(string.Format(
					m_resMgr.GetString( "errInvalidPkg" ), "Package" ));

			// Program (Advertisement Specific)
			if ( string.Compare( ddProgramName.SelectedValue,
				         		Guid.Empty.ToString() ) == 0 )
				throw new BrireRenException(string.Format(
					m_resMgr.GetString( "errInvalidDD" ), "Program"));

			// Do not allow distribution without collections
			//150390-If the status is enabled and if the distribution list is empty then we should throw this error
			if(policyEnabledCtrl.PolicyEnabled) 
			{ 
				// A null collection set counts as no collections.
				if(!((collectionPicker.SelectedCollections != null) && (collectionPicker.SelectedCollections.Count > 0) )) 
				{ 
					throw new BrireRenException(m_resMgr.GetString( "errNoCollection" )); 
				} 
			}
		} // CheckMandatory
		
		/// <summary>
		/// Permissions come from the parent page. In portal mode everything related to the package
		/// is read-only and the policy control is hidden. Otherwise the picker is read-only unless
		/// the user has both write and apply rights. Example: write without apply, or no write at
		/// all, gives read-only; write with apply gives editable.
		/// </summary>
		private void UpdateUI()
		{
			bool bHasWriteRights		= HaveWritePermission;
			bool bHasApplyToColRights	= HaveApplyToColPermission;

			// General

			ddProgramName.Enabled		= bHasWriteRights;
			ctrlNameDesc.UpdateUI( bHasWriteRights );

			// Update CollectionPicker & policyEnabledCtrl (only) for Portal
			if ( ((SVTaskUI)Page).CalledFromSWPortal )
			{
				collectionPicker.IsReadOnly = true;

				lnkShowPackage.Enabled		= false;
				lnkShowProgram.Enabled		= false;
				ddProgramName.Enabled		= false;
				policyEnabledCtrl.Visible	= false;
			}
			else
			{
				policyEnabledCtrl.Visible	= true;

				collectionPicker.IsReadOnly	= bHasWriteRights	? ! bHasApplyToColRights : 
					                        !bHasWriteRights;
			
				// SoftwareDelivery Package Property
				lnkShowPackage.Enabled = ( ( tbPackageGuid.Value.ToString() != Guid.Empty.ToString() )
										   || ( lnkSelectPackage.Text != m_resMgr.GetString( "lnkSelectPackage" ) ) );
				// Outside the portal, the show links are enabled only when there is something to
				// open: a non-empty package guid or a package name in the link, and a non-empty
				// program selection.
				lnkShowProgram.Enabled		= ( ddProgramName.SelectedValue != Guid.Empty.ToString() );
				ddProgramName.Enabled		= true;
			}
			
				// Without write rights, or in the portal, all three links are disabled, and the
				// image's client onclick is replaced with "return false" so that a click in the
				// browser does not post back.
				if( ! bHasWriteRights || ((SVTaskUI)Page).CalledFromSWPortal ) 
				{
					lnkSelectPackage.Enabled	= false;
					lnkShowPackage.Enabled		= false;
					lnkShowProgram.Enabled		= false;
					imgSelectPackage.Attributes.Add( "onclick", "javascript:return false;" );

		
				}
				
				// Run Options
				ctrlRunOptions.updateUI( HaveWritePermission );
				
				// New Remove Checkbox
				ctrlTaskRemovalAvailability.UpdateUI( HaveWritePermission );
		} // UpdateUI


		/// <summary>
		/// Rebuilds the program dropdown from the package in tbPackageGuid. An item that is not a
		/// PackageItem throws. On any failure, the list gets the "no programs" placeholder if it is
		/// empty, and the page message includes the exception text.
		/// </summary>
		private void LoadPrograms()
		{
			IItem item				= null;
			PackageItem exec		= null;

			try
			{								
				ddProgramName.Items.Clear();
				if( lnkSelectPackage.Text.Length >= 0
					&& new Guid(tbPackageGuid.Value) != Guid.Empty )
				{
					item = Item.GetItem( new Guid( tbPackageGuid.Value ) );
					if( (item is PackageItem) == false )
						throw new BrireRenException(
							string.Format( "Unknown item type. Expected \"{0}\", received \"{1}\"",
							typeof( PackageItem ).ToString(),
							item.GetType().ToString() )
							);

					exec = (PackageItem) item;		

					ItemCollection prgms	= Item.GetItems( exec.GetProgramGuids() );
				
					string[] nameArray		= new string[prgms.Count];
					Guid[] guidArray		= new Guid[prgms.Count];
					for( int i = 0; i < prgms.Count; i++ )
					{
						IItem imm = (IItem)prgms[i];
						if( ( imm is ProgramItem ) == true )
						{
							// A program with a blank name gets a generated name that includes its
							// guid. One that also has an empty guid is skipped and keeps a null
							// name and an empty guid, as non-program items do.
							if( imm.Name.Trim().Length <= 0 )
							{
								if ( imm.Guid.Equals( Guid.Empty ) )
									continue;

								imm.Name = string.Format( "Unnamed Program (Guid: {0})", imm.Guid.ToString() );
							}
							nameArray[i]		= imm.Name;
							guidArray[i]		= imm.Guid;
						}
						else
							guidArray[i]		= Guid.Empty;
					}

					// Sorts by name and carries each guid along; skipped entries have null names,
					// sort first, and are then dropped by the empty-guid filter. Example: names
					// [Setup, null, Install] produce the list Install, Setup.
					Array.Sort( nameArray, guidArray );	
					
					ddProgramName.Items.Clear();
					for( int i = 0; i < guidArray.Length; i++ )
						if ( ! Guid.Empty.Equals( guidArray[i] ) )
							ddProgramName.Items.Add(
								new ListItem( nameArray[i], guidArray[i].ToString() ) );
				}

				// Add a No Program Item at the end if necessary
				if( ddProgramName.Items.Count <= 0 )
					ddProgramName.Items.Add( 
						new ListItem( m_resMgr.GetString( "mnuNoPrograms" ),
						              Guid.Empty.ToString() ) );

                
				// Preselects the entry whose text equals the "SettingsImportActiveOnStart"
				// resource string; if there is none, the first entry is selected.
				ListItem item2 = ddProgramName.Items.FindByText( m_resMgr.GetString( "SettingsImportActiveOnStart" ) );
				
				if ( item2 == null )
					ddProgramName.SelectedIndex = 0;
				else
					ddProgramName.SelectedIndex = ddProgramName.Items.IndexOf( item2 );
			}
			catch( Exception ex )
			{
				// The placeholder is added only when nothing was listed before the failure.
				if( ddProgramName.Items.Count == 0 )
				{
					ddProgramName.Items.Add( 
						new ListItem(	m_resMgr.GetString( "mnuNoPrograms" ),
										Guid.Empty.ToString() ) );
					ddProgramName.SelectedIndex = 0;
				}
				((SVTaskUI)Page).SetMessage( string.Format(
					m_resMgr.GetString( "errPackageItemNotSelected" ), ex.Message ), false );
			}
		} // LoadPrograms

		/// <summary>
		/// Runs from the package click handlers during a postback. Unparsable text in the hidden
		/// field counts as empty, and then nothing changes. A guid that does not resolve to a
		/// package resets the link text and the hidden field, so CheckMandatory will reject the
		/// save.
		/// </summary>
		private void LoadPackage()
		{
			PackageItem exec		= null;
			Guid execGuid = Guid.Empty;

			try
			{
				execGuid = new Guid(tbPackageGuid.Value);
			}
			catch( Exception ) {}

			if( execGuid != Guid.Empty )
			{
				Guid guid = new Guid( tbPackageGuid.Value );

				exec = Item.GetItem( guid ) as PackageItem;

				IItem item			= Item.GetItem( guid );
			
				// Both lookups must produce a PackageItem before its name replaces the link text.
				if ( ( exec != null ) && ( item is PackageItem ) )
				{
					lnkSelectPackage.Text		= exec.Name;
					lnkShowPackage.Enabled		= true;

					PackageProgramLink();
				}
				else
				{
					lnkSelectPackage.Text		= m_resMgr.GetString( "lnkSelectPackage" );
					lnkShowPackage.Enabled		= false;
					tbPackageGuid.Value			= Guid.Empty.ToString();
				}
				
				UpdateUI();
				LoadPrograms();	
                // Reselects the saved program when the chosen package contains it; otherwise the
                // default chosen by LoadPrograms stays.
                ListItem item2 = ddProgramName.Items.FindByValue( m_advItem.ProgramGuid.ToString() );
				if ( item2 != null )
					ddProgramName.SelectedIndex = ddProgramName.Items.IndexOf( item2 );
			}
		} // LoadPackage 

		/// <summary>
		/// Builds Item.aspx URLs under the NS virtual directory. {1} fills both Guid and ItemGuid,
		/// and ContentFrame gets a fresh guid with the dashes removed, so each render produces a
		/// different frame name. The program link uses the saved ProgramGuid, not the current
		/// dropdown selection.
		/// </summary>
		private void PackageProgramLink()
		{
			string strPackageLink = "{0}/Item.aspx?ContentFrame=content{3}&Guid={1}&TreeGuid={2}&ItemGuid={1}";
			string strProgramLink = "{0}/Item.aspx?ContentFrame=content{4}&Guid={1}&tab=programs&programGuid={2}&TreeGuid={3}&ItemGuid={1}";
			lnkShowPackage.NavigateUrl = string.Format(strPackageLink,
				PathService.GetNSVirtualDir(),
				tbPackageGuid.Value.ToString(),
				Guids.PackageTreeGuid.ToString("D"),
				System.Guid.NewGuid().ToString().Replace("-", ""));

			lnkShowProgram.NavigateUrl = string.Format(strProgramLink, 
				PathService.GetNSVirtualDir(),
				tbPackageGuid.Value.ToString(), 
				m_advItem.ProgramGuid.ToString(),
				Guids.PackageTreeGuid.ToString("D"),
				System.Guid.NewGuid().ToString().Replace("-", ""));
		}

		/// <summary>
		/// 	Disable controls for Portal
		/// </summary>
		public void UpdateUIForPortal()
		{
			// Public and separate from UpdateUI: it disables the package, program and collection
			// inputs but leaves policyEnabledCtrl visible.
			lnkShowPackage.Enabled = false;
			lnkShowProgram.Enabled = false;
			lnkSelectPackage.Enabled = false;
			ddProgramName.Enabled = false;
			collectionPicker.Enabled = false;
		}

	}
	
}
