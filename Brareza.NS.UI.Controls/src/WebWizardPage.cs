using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.NS.UI.Controls.Utilities;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
    /// The class represents a page that will implement a WebWizard. 
    /// It is the master / base page for all pages to be enteres in a WebWizard.
    /// </summary>
	public class WebWizardPage : Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage
	{
		#region IDs / Delegates 
		/// <summary>
		/// These are indexes into fButtonWidths, whose length 5 has to cover WB_APPLY.
		/// </summary>
		private const int WB_NEXT	 = 0  ;
		private const int WB_BACK	 = 1  ;
		private const int WB_CANCEL	 = 2  ;
		private const int WB_FINISH	 = 3  ;
		private const int WB_APPLY	 = 4  ;
		#endregion IDs / Delegates 

		#region Protected Members
		private object m_oParentWebWizard = new WebWizard();
		private float[] fButtonWidths = new float[5];
		private string m_sWizardEventName = "";
		[Persist(Scope.ServerAndClient)]
		public bool m_bCloseWindow = false;
		[Persist(Scope.ServerAndClient)]
		public StringCollection m_listCriticalErrors = new StringCollection() ;
		[Persist(Scope.ServerAndClient)]
		public StringCollection m_listWarnings = new StringCollection() ;
		[Persist(Scope.ServerAndClient)]
		public StringCollection m_listInformation = new StringCollection() ;
		[Persist(Scope.ServerAndClient)]
		public bool m_bShowCriticalErrors = false ;
		[Persist(Scope.ServerAndClient)]
		public bool m_bShowWarnings = false ;
		[Persist(Scope.ServerAndClient)]
		public bool m_bShowInformation = false ;
		#endregion Protected Members

		#region Public Properties

        [CategoryAttribute("Parent Wizard of Page"), ReadOnly(true)]
        public WebWizard ParentWebWizard
		{
			get
			{
                if (m_oParentWebWizard == null)
                {
                    return null;
                }
                else
                {
                    return (WebWizard)m_oParentWebWizard;
                }
			}
		}

        private WizardButton m_btnWizardNext;
        [Persist(Scope.ServerAndClient)]
		public WizardButton WizardNext
		{
            get
            {
                return m_btnWizardNext;
            }
            set
            {
                m_btnWizardNext = value;
            }
		}

         private WizardButton m_btnWizardBack ;
         [Persist(Scope.ServerAndClient)]
         public WizardButton WizardBack
		{
            get
            {
                return m_btnWizardBack;
            }
            set
            {
                m_btnWizardBack = value;
            }
		}
        
        private WizardButton m_btnWizardCancel ;
        [Persist(Scope.ServerAndClient)]
        public WizardButton WizardCancel
		{
            get
            {
                return m_btnWizardCancel;
            }
            set
            {
                m_btnWizardCancel = value;
            }
		}

        private WizardButton m_btnWizardFinish ;
        [Persist(Scope.ServerAndClient)]
        public WizardButton WizardFinish
		{
            get
            {
                return m_btnWizardFinish;
            }
            set
            {
                m_btnWizardFinish = value;
            }
		}
		#endregion Public Properties

		#region Constructor / Destructor
		public WebWizardPage ()
		{
		    
            m_btnWizardNext = new WizardButton("Next");
            m_btnWizardBack = new WizardButton("Back") ;
            m_btnWizardCancel = new WizardButton("Cancel");
            m_btnWizardFinish = new WizardButton("Finish");

		}

		#endregion Constructor / Destructor

		#region Handlers

		protected override void OnInit(EventArgs e)
		{

			this.Load += new EventHandler(this.Page_OnLoad);
			base.OnInit(e);
			SessionStore objSessionStore = new SessionStore(this.Session, this.InstanceGuid) ;
			Persister objPersister = new Persister(new IBackingStore[]{objSessionStore});

			// The wizard is looked up under the instance GUID in braces and upper case.
			// Page_OnLoad saves under the same key, and WizardPageCollection.Add appends the same
			// string to every page URL, so all three formats must stay identical.
			bool bLoaded = objPersister.LoadObject(this.InstanceGuid.ToString("B").ToUpper (), m_oParentWebWizard) ;
			// A failed load and a null wizard are both treated as an expired session.
			if (bLoaded == false || this.ParentWebWizard==null)
			{
				throw new WebWizardTimedOutException("Session timed out. Please restart the Wizard.") ;
			}

			this.ParentWebWizard.m_bSaveWizard = false ; // Do not save wizard on init. It will wipe out the attributes that were reset in Page_OnLoad.

			// Set the Behaviour Path for this page same as that of the Parent Web Wizard
			this.BehaviourPath = this.ParentWebWizard.BehaviourPath ;

			string sCurrentPageFriendlyName = this.ParentWebWizard.WizardPages[this.PageURL] ;
			int iCurrentPageIndex = this.ParentWebWizard.WizardPages.GetPageIndexByFriendlyName(sCurrentPageFriendlyName);
			// Load command query string parameters from the Parent WebWizard's attribute - that were set in the previous page
			CommandLineParser oCommandLineParser = new CommandLineParser(ParentWebWizard.m_collQueryString, sCurrentPageFriendlyName);
			oCommandLineParser.LoadObjectFromCommandLine(this.ParentWebWizard);
			// Load any command query string from the current page also.(This might override the ones from previous page.)			
			CommandLineParser oCommandLineParserCurrentPage = new CommandLineParser(this.Page.Request.QueryString, sCurrentPageFriendlyName);
			oCommandLineParserCurrentPage.LoadObjectFromCommandLine(this.ParentWebWizard);

			// This runs in OnInit, before Page_OnLoad applies the query-string button overrides,
			// so a "wizardnext"/"wizardback" argument can still override the Enabled and Visible
			// values set here.
			SetWizardButtonStates(iCurrentPageIndex);
		}

		private void Page_OnLoad (object sender , EventArgs e)
		{
			// Save the Parent WebWizard if required
			if (this.ParentWebWizard.m_bSaveWizard == true)
			{
				SessionStore objSessionStore = new SessionStore(this.Session, this.InstanceGuid) ;
				Persister objPersister = new Persister(new IBackingStore[] {objSessionStore});
				objPersister.SaveObject(this.InstanceGuid.ToString("B").ToUpper (), this.ParentWebWizard) ;
			}
			string sCurrentPageFriendlyName = this.ParentWebWizard.WizardPages[this.PageURL];

            CommandLineParser WebWizardPageCommandLineParser = new CommandLineParser(this.ParentWebWizard.m_collQueryString, sCurrentPageFriendlyName);
            // the button and its properties
			WebWizardPageCommandLineParser.LoadObjectFromCommandLine(this.WizardNext, "wizardnext");
            WebWizardPageCommandLineParser.LoadObjectFromCommandLine(this.WizardBack, "wizardback"); 
            WebWizardPageCommandLineParser.LoadObjectFromCommandLine(this.WizardCancel, "wizardcancel"); 
            WebWizardPageCommandLineParser.LoadObjectFromCommandLine(this.WizardFinish, "wizardfinish"); 
           
			CommandLineParser oCommandLineParserCurrentPage = new CommandLineParser(this.Page.Request.QueryString, sCurrentPageFriendlyName);
			oCommandLineParserCurrentPage.LoadObjectFromCommandLine(this.WizardNext, "wizardnext"); 
           oCommandLineParserCurrentPage.LoadObjectFromCommandLine(this.WizardBack, "wizardback"); 
            oCommandLineParserCurrentPage.LoadObjectFromCommandLine(this.WizardCancel, "wizardcancel"); 
            oCommandLineParserCurrentPage.LoadObjectFromCommandLine(this.WizardFinish, "wizardfinish"); 

			// This runs after the button overrides, so the persisted page state includes them.
			SavePage(this.PageURL, this);
			
			// The widths must be filled before RegisterWebWizardPagePropertiesOnClient reads them
			// below. Apply has no WizardButton, so its width comes from the wizard's
			// ApplyButtonText.
			fButtonWidths[WB_NEXT]=WizardButton.CalculateButtonWidth(this.WizardNext.InnerText,this.ParentWebWizard.MinimumButtonWidth); 
			fButtonWidths[WB_BACK]=WizardButton.CalculateButtonWidth(this.WizardBack.InnerText,this.ParentWebWizard.MinimumButtonWidth);             
			fButtonWidths[WB_FINISH]=WizardButton.CalculateButtonWidth(this.WizardFinish.InnerText,this.ParentWebWizard.MinimumButtonWidth);    
            fButtonWidths[WB_CANCEL]=WizardButton.CalculateButtonWidth(this.WizardCancel.InnerText,this.ParentWebWizard.MinimumButtonWidth);
			fButtonWidths[WB_APPLY]=WizardButton.CalculateButtonWidth(this.ParentWebWizard.ApplyButtonText,this.ParentWebWizard.MinimumButtonWidth);


			string sWebWizardBehaviourPath = "<Script language='javascript' src='";
			// BehaviourPath is concatenated as is, so it needs a trailing separator: "/scripts/"
			// gives "/scripts/WebWizard.js".
			sWebWizardBehaviourPath += this.BehaviourPath + "WebWizard.js'></Script>" ;

			this.RegisterClientScriptBlock("behaviourPath",sWebWizardBehaviourPath);
			// The value posted back in this field is read below and selects the navigation event.
			this.RegisterHiddenField("txtWizardEventName","");
			this.RegisterClientScriptBlock("Variable", "<script>var sNextActivePage = \"\" ;</script>");

			this.RegisterWebWizardPagePropertiesOnClient () ;
			this.FriendlyName = this.ParentWebWizard.WizardPages[this.PageURL] ;

			if (this.IsPostBack)
			{
				m_sWizardEventName="" ;

				string sWizardEvent = this.Request.Params["txtWizardEventName"] ;
				// A missing field raises nothing. An empty value still reaches
				// RaiseWizardNavigationEvent, which returns at once for an empty event name.
				if (sWizardEvent != null)
				{
					m_sWizardEventName = sWizardEvent ;
					RaiseWizardNavigationEvent();
				}
			}
		}

		#endregion

		#region Public Member Functions

		/// <summary>
		/// Only a single flag is stored. A combined value such as CriticalError | Warning (3)
		/// matches no case and adds nothing, but the page is still saved.
		/// </summary>
		public void AddMessage(string sMessage, MessageType eMsgType)
		{
			MessageType eMessageType =  eMsgType;
        
			switch(eMessageType)
			{
				case MessageType.CriticalError:
					this.m_listCriticalErrors.Add(sMessage);
					break;
				case MessageType.Information:
					this.m_listInformation.Add(sMessage);
					break;
				case MessageType.Warning:
					this.m_listWarnings.Add(sMessage);
					break;
			}

			SavePage(this.PageURL, this);

		}

		public void ShowMessages()
		{
			// All three show flags move together, so a category with no messages is also flagged
			// as shown when any other category has one.
			if(this.m_listCriticalErrors.Count<=0 && this.m_listWarnings.Count <= 0 && this.m_listInformation.Count <=0) 
			{
				this.m_bShowCriticalErrors=this.m_bShowInformation=this.m_bShowWarnings=false;
			}
			else 
			{
				this.m_bShowCriticalErrors=this.m_bShowInformation=this.m_bShowWarnings=true;
			}
			
			this.SavePage(this.PageURL, this);

		}

		/// <summary>
		/// This only ever turns flags on, and only for selected categories that hold messages.
		/// Flags that are already set stay set.
		/// </summary>
		public void ShowMessages(MessageType eMsgType)
		{
			if 
				( (eMsgType & MessageType.CriticalError) != 0 &&  this.m_listCriticalErrors.Count>0	)
			{
				this.m_bShowCriticalErrors = true;
			}
			if 
				( (eMsgType & MessageType.Information) != 0 && this.m_listInformation.Count>0	)
			{
				this.m_bShowInformation = true;
			}
			if 
				( ( eMsgType & MessageType.Warning) != 0 &&  this.m_listWarnings.Count>0 )
			{
				this.m_bShowWarnings = true;
			}

			this.SavePage(this.PageURL, this);

		}

		public void ClearMessages()
		{

			this.m_listCriticalErrors.Clear();
			this.m_listWarnings.Clear();
			this.m_listInformation.Clear();

			this.m_bShowCriticalErrors=this.m_bShowInformation=this.m_bShowWarnings=false;

			this.SavePage(this.PageURL, this);
		}

		public void ClearMessages(MessageType eMsgType)
		{
			if 
				( ( eMsgType & MessageType.CriticalError ) != 0)
			{
				this.m_listCriticalErrors.Clear();
				this.m_bShowCriticalErrors = true ;
			}
			if 
				( ( eMsgType & MessageType.Information ) != 0)
			{
				this.m_listInformation.Clear();
				this.m_bShowInformation = true ;
			}
			if 
				( ( eMsgType & MessageType.Warning ) != 0)
			{
				this.m_listWarnings.Clear();
				this.m_bShowWarnings = true ;
			}

			this.SavePage(this.PageURL, this);
		}

		public void HideMessages()
		{
			this.m_bShowCriticalErrors=this.m_bShowInformation=this.m_bShowWarnings=false;
			this.SavePage(this.PageURL, this);
		}

		public void HideMessages(MessageType eMsgType)
		{
			if 
				( ( eMsgType & MessageType.CriticalError) != 0)
			{
				this.m_bShowCriticalErrors=false;
			}
			if 
				( (eMsgType & MessageType.Information) != 0)
			{
				this.m_bShowInformation=false;
			}
			if 
				( ( eMsgType & MessageType.Warning) != 0)
			{
				this.m_bShowWarnings=false;
			}

			this.SavePage(this.PageURL, this);
		}

		public bool IsAnyMessageReported()
		{
			bool bIsMessageReported=false;
			if (this.m_listCriticalErrors.Count>0 || this.m_listInformation.Count>0 || this.m_listWarnings.Count>0)
			{
				bIsMessageReported=true;
			}
			return bIsMessageReported;
		}
        
		/// <summary>
		/// The result is true if at least one selected category holds a message. A value of 0
		/// selects nothing and gives false.
		/// </summary>
		public bool IsAnyMessageReported(MessageType eMsgType)
		{
			bool bTempTrue=true;
			bool bReturnValue=false;

			if 
				((eMsgType & MessageType.CriticalError) != 0 && this.m_listCriticalErrors.Count>0)
			{
				bReturnValue=(bReturnValue || bTempTrue);
			}
			if 
				((eMsgType & MessageType.Information) != 0 && this.m_listInformation.Count>0)
			{
				bReturnValue=(bReturnValue || bTempTrue);
			}
			if 
				( (eMsgType & MessageType.Warning) != 0 && this.m_listWarnings.Count>0)
			{
				bReturnValue=(bReturnValue || bTempTrue);
			}

			return bReturnValue;
		}	

		/// <summary>
		/// iPageIndex must be a valid index into WizardPages, because the key lookup is not
		/// range-checked here.
		/// </summary>
		public new bool LoadPage(int iPageIndex, Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage page )
		{
			string sPageURL = ((NameObjectCollectionBase) this.ParentWebWizard.WizardPages).Keys[iPageIndex];
			return LoadPage(sPageURL, page);
		}

		public new void SavePage(int iPageIndex , Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage page )
		{
			// Out-of-range indexes are ignored silently and nothing is saved.
			if(iPageIndex < 0 || iPageIndex > ((NameObjectCollectionBase) this.ParentWebWizard.WizardPages).Count - 1)
			{
				return;
			}
			string sPageURL = ((NameObjectCollectionBase) this.ParentWebWizard.WizardPages).Keys[iPageIndex];
			SavePage(sPageURL, page);
		}


		#endregion Public Member Functions

		#region Private Member Functions

		private void RaiseWizardNavigationEvent()
		{
			bool bServerHandlerExecSuccess = true ;
			string sRedirectURL = "" ;

			// These are reset before any early return. NextActivePage is cleared so that a value
			// set by a ServerClick handler can be detected below.
			m_bCloseWindow = false;

			this.ParentWebWizard.NextActivePage = string.Empty;

			if (m_sWizardEventName.CompareTo(string.Empty)==0) 
			{
				return;
			}

			switch(m_sWizardEventName)
			{
				case "WizardNext":
					bServerHandlerExecSuccess = WizardNext.RaiseServerClick();
					break;

				case "WizardBack":
					bServerHandlerExecSuccess = WizardBack.RaiseServerClick();
					break;

				case "WizardCancel":
					bServerHandlerExecSuccess = WizardCancel.RaiseServerClick();
					break;

				case "WizardFinish":
					bServerHandlerExecSuccess = WizardFinish.RaiseServerClick();
					break;
			}

			// A handler returning false cancels the navigation: there is no redirect and no close.
			if(!bServerHandlerExecSuccess)
			{
				return ;
			}

			if (this.ParentWebWizard.NextActivePage.CompareTo(string.Empty)!=0)
			{
                // the next active page set by a handler overrides page strategy so just redirect to it and exit
                sRedirectURL = this.ParentWebWizard.WizardPages.GetURLByFriendlyName(this.ParentWebWizard.NextActivePage);
                // This overload ends the response, unlike the Redirect(url, false) calls below,
                // which let the page lifecycle continue after the method returns.
                this.Response.Redirect(sRedirectURL);
                return;
			}
			
			//if its the Cancel Button
			if(m_sWizardEventName.CompareTo("WizardCancel")==0)
			{
				m_bCloseWindow=true;
				this.SavePage(this.FriendlyName, this);

				if (this.ParentWebWizard.CancelRedirectURL!="")
				{
					RegisterClientScriptBlock("CancelRedirect", "<script>parent.bCancelRedirect = true;</script>");
				}

				return;
			}

			//if its the Finish button and there is a summary page defined
			if (m_sWizardEventName.CompareTo("WizardFinish")==0 && this.ParentWebWizard.SummaryPage)
			{
				
				// With no named summary page, the last page counts as the summary. A name that is
				// not found gives -1, which the current index never equals for a known page.
				int iCurrentPageIndex=GetCurrentPageIndex();
				int iSummaryPageIndex=-1;
				if (this.ParentWebWizard.SummaryPageFriendlyName.CompareTo(string.Empty)!=0)
				{
					iSummaryPageIndex = this.ParentWebWizard.WizardPages.GetPageIndexByFriendlyName(this.ParentWebWizard.SummaryPageFriendlyName);
				}
				else
				{
					iSummaryPageIndex = this.ParentWebWizard.WizardPages.Count - 1 ;
				}
	
				//if already at the summary page, save data and redirect
				if (iCurrentPageIndex == iSummaryPageIndex)
				{

					if (this.ParentWebWizard.OKRedirectURL!="")
					{
						RegisterClientScriptBlock("OKRedirect", "<script>parent.bOKRedirect = true;</script>");
					}

					return;
				}
				
				sRedirectURL = string.Empty ;
				if (this.ParentWebWizard.SummaryPageFriendlyName.CompareTo(string.Empty)!=0)
				{
					sRedirectURL = this.ParentWebWizard.WizardPages.GetURLByFriendlyName(this.ParentWebWizard.SummaryPageFriendlyName);
				}
				else
				{
					sRedirectURL = this.ParentWebWizard.WizardPages.Keys[this.ParentWebWizard.WizardPages.Count - 1] ;
				}

				this.Response.Redirect(sRedirectURL, false);

				return;
			}


			// else change the page as per the button pressed
			int iPageIndex = GetCurrentPageIndex() ;			
            // Next and Back index into WizardPages directly. They rely on SetWizardButtonStates
            // disabling Back on page 0 and hiding or disabling Next at the end.
            if(m_sWizardEventName.CompareTo("WizardNext")==0)
			{
				sRedirectURL = this.ParentWebWizard.WizardPages.Keys[iPageIndex+1] ;
			}
			else if(m_sWizardEventName.CompareTo("WizardBack")==0)
			{
				sRedirectURL = this.ParentWebWizard.WizardPages.Keys[iPageIndex-1] ;
			}
			this.Response.Redirect(sRedirectURL, false);
            return;
		}

		/// <summary>
		/// The search compares the full key, including the appended InstanceGuid, with PageURL and
		/// returns -1 when there is no match.
		/// </summary>
		private int GetCurrentPageIndex()
		{
			for (int iLoop=0; iLoop<this.ParentWebWizard.WizardPages.Count; iLoop++)
			{
				if ( this.ParentWebWizard.WizardPages.Keys[iLoop].CompareTo(this.PageURL) == 0)
					return iLoop ;
			}
			return -1 ;
		}

		private void RegisterWebWizardPagePropertiesOnClient()
		{

			System.Text.StringBuilder sbClientScriptBlock = new System.Text.StringBuilder();

			int iCurrentPageIndex = GetCurrentPageIndex() ;
			int iTotalPages = this.ParentWebWizard.WizardPages.Count ;

			sbClientScriptBlock.Append("<script>");

			// Register the title and subtitle of the wizard
			sbClientScriptBlock.AppendFormat("parent.sWizardTitle = \"{0}\";",this.ParentWebWizard.WizardTitle);
			sbClientScriptBlock.AppendFormat("parent.sWizardSubTitle = \"{0}\";",this.ParentWebWizard.WizardSubTitle);

			// Register active page index
			sbClientScriptBlock.AppendFormat("parent.iActivePageIndex = {0};",iCurrentPageIndex.ToString());

			// Register Progress Display format
			sbClientScriptBlock.AppendFormat("parent.sProgressDisplayFormat = \"{0}\";",this.ParentWebWizard.ProgressDisplayFormat);

			// Register Apply button Text
			sbClientScriptBlock.AppendFormat("parent.sApplyButtonText = \"{0}\";",this.ParentWebWizard.ApplyButtonText);

			// Register Wizard Page Count
			sbClientScriptBlock.AppendFormat("parent.iWizardPagesCount = {0};",iTotalPages.ToString());

			// Register Apply button Access Key
			sbClientScriptBlock.AppendFormat("parent.sApplyButtonAccessKey = \"{0}\";",this.ParentWebWizard.ApplyButtonAccessKey);


			// Register Summary Page Index
			int iSummaryPageIndex=-1;
			// Unlike the Finish handling, an unnamed summary page is sent to the client as -1
			// rather than as the last page index.
			if (this.ParentWebWizard.SummaryPage && this.ParentWebWizard.SummaryPageFriendlyName.CompareTo(string.Empty)!=0)
			{
				iSummaryPageIndex = this.ParentWebWizard.WizardPages.GetPageIndexByFriendlyName(this.ParentWebWizard.SummaryPageFriendlyName);
			}
			// The index is emitted as a quoted string, not a number.
			sbClientScriptBlock.AppendFormat("parent.iSummaryPageIndex = \"{0}\";",iSummaryPageIndex);


			// In this branch every button gets one width. It is the largest of Next, Back and
			// Cancel, then of Apply (summary page showing Apply) or Finish, and never below 70.
			// For example, Next 60, Back 55, Cancel 80 and Finish 90 give 90, and all widths under
			// 70 give 70.
			if (this.ParentWebWizard.SameWidthButtons)
			{
				float fDefaultWidth = fButtonWidths[WB_NEXT];

				// This loop covers WB_BACK through WB_CANCEL only because their values are 1 and
				// 2. Renumbering the constants changes which widths are compared.
				for (int i=WB_BACK; i<=WB_CANCEL; i++)
				{
					fDefaultWidth = (fDefaultWidth > fButtonWidths[i]) ? fDefaultWidth : fButtonWidths[i]  ;
				}

				int iPageWithFinishOrApplyButton = -1 ;
				if (iSummaryPageIndex!=-1)	// Summary Page Index Set
				{
					iPageWithFinishOrApplyButton = iSummaryPageIndex ;
				}
				else
				{
					iPageWithFinishOrApplyButton = iTotalPages -1  ; // Last Page
				}

				if (this.ParentWebWizard.SummaryPage && iCurrentPageIndex == iPageWithFinishOrApplyButton)
				{
					fDefaultWidth = (fDefaultWidth > fButtonWidths[WB_APPLY]) ? fDefaultWidth : fButtonWidths[WB_APPLY]  ;
				}
				else
				{
					fDefaultWidth = (fDefaultWidth > fButtonWidths[WB_FINISH]) ? fDefaultWidth : fButtonWidths[WB_FINISH]  ;
				}

				fDefaultWidth = (fDefaultWidth > 70) ? fDefaultWidth : 70;

				sbClientScriptBlock.AppendFormat ("parent.fWizardNextWidth = \"{0}\";" , fDefaultWidth);
				sbClientScriptBlock.AppendFormat ("parent.fWizardBackWidth = \"{0}\";" , fDefaultWidth);
				sbClientScriptBlock.AppendFormat ("parent.fWizardFinishWidth = \"{0}\";" , fDefaultWidth);
				sbClientScriptBlock.AppendFormat ("parent.fWizardCancelWidth = \"{0}\";" , fDefaultWidth);
				sbClientScriptBlock.AppendFormat ("parent.fWizardApplyWidth = \"{0}\";" , fDefaultWidth);

			}
			else
			{
				sbClientScriptBlock.AppendFormat ("parent.fWizardNextWidth = \"{0}\";" , fButtonWidths[WB_NEXT] );
				sbClientScriptBlock.AppendFormat ("parent.fWizardBackWidth = \"{0}\";" , fButtonWidths[WB_BACK] );
				sbClientScriptBlock.AppendFormat ("parent.fWizardFinishWidth = \"{0}\";" , fButtonWidths[WB_FINISH] );
				sbClientScriptBlock.AppendFormat ("parent.fWizardCancelWidth = \"{0}\";" , fButtonWidths[WB_CANCEL] );
				sbClientScriptBlock.AppendFormat ("parent.fWizardApplyWidth = \"{0}\";" , fButtonWidths[WB_APPLY] );
			}
			sbClientScriptBlock.Append("</script>");

			RegisterStartupScript("WebWizardPageProperties",sbClientScriptBlock.ToString()) ;

		}

		private void SetWizardButtonStates(int iPageIndex)
		{
			if (this.ParentWebWizard == null)
				return ;
		
			// In summary-page mode Finish shows on every page. Otherwise it shows only on the last
			// page.
			if (this.ParentWebWizard.SummaryPage || iPageIndex == this.ParentWebWizard.WizardPages.Count - 1 )
			{
				this.WizardFinish.Visible = true ;
			}
			else
			{
				this.WizardFinish.Visible = false ;
			}

			// An index of -1 (page not found) leaves Back enabled.
			if (iPageIndex == 0)
			{
				this.WizardBack.Enabled = false ;
			}
			else
			{
				this.WizardBack.Enabled = true ;
			}

			if (this.ParentWebWizard.SummaryPage)
			{
				// In summary-page mode Next is disabled, not hidden, on the last two pages. With 5
				// pages that is indexes 3 and 4.
				if (iPageIndex >= this.ParentWebWizard.WizardPages.Count -2  )
				{
					this.WizardNext.Enabled = false ;
				}
			}
			else
			{
				if (iPageIndex == this.ParentWebWizard.WizardPages.Count - 1)
				{
					this.WizardNext.Visible = false;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// This is an Exception raised whe the session times out before the completion of WebWizard
	/// </summary>
	public class WebWizardTimedOutException :  Exception
	{
		public WebWizardTimedOutException (string sMessage) : base (sMessage)
		{
		}
	}

	/// <summary>
	/// The values are distinct bits, so callers can combine them and the page tests each one with
	/// &amp;.
	/// </summary>
	[Flags]
    public enum MessageType
    {
        CriticalError	=1,
        Warning			=2,
        Information		=4
    }

	[Flags]
    public enum WizardMode
    {
        Simple			=1,
        Advanced		=2,
        Edit			=4
    }

	/// <summary>
	/// This is a strictly typed collection of the pages to be added to the WebWizard control.
	/// </summary>
	public class WizardPageCollection : NameValueCollection
	{
		WebWizard m_ParentWebWizard = null;

		internal WizardPageCollection () : base ()
		{
		}

		internal WizardPageCollection (WebWizard oParentWebWizard ) : base ()
		{
			this.m_ParentWebWizard = oParentWebWizard;
		}
		/// <summary>
		/// Adds a WebWizardPage in the collection.
		/// </summary>
		/// <param name="sPageUrl">The URL of the WebWizard Page</param>
		/// <param name="sFriendlyName">The friendly name for the page.</param>
        public override void Add(string sPageUrl, string sFriendlyName)
        {
            // Both URL resolution and the InstanceGuid come from the parent, and the internal
            // parameterless constructor leaves it null.
            if (m_ParentWebWizard == null)
            {
                throw new Exception("Set the Parent WebWizard for this Wizard Pages collection.");
            }

            // convert to fully-qualified URL to bring it to uniform style that we can query for URL later
            string sFullyQualifiedUrl = StringUtilities.GetFullyQualifiedURL(sPageUrl, this.m_ParentWebWizard.Page);

            // A URL that already has a query string gets "&InstanceGuid=" appended, and one
            // without gets "?InstanceGuid=". For example, "a.aspx?x=1" becomes
            // "a.aspx?x=1&InstanceGuid={...}".
            if (sFullyQualifiedUrl.IndexOf("?") != -1)
            {
                sFullyQualifiedUrl += "&InstanceGuid=" + m_ParentWebWizard.m_InstanceGuid.ToString("B").ToUpper();
            }
            else
            {
                sFullyQualifiedUrl += "?InstanceGuid=" + m_ParentWebWizard.m_InstanceGuid.ToString("B").ToUpper();
            }

            // Set replaces the friendly name when the same URL is added again.
            // NameValueCollection.Add would join both names with a comma.
            this.Set(sFullyQualifiedUrl, sFriendlyName);
        }

		/// <summary>
		/// Adds a WebWizardPage in the collection, using its position as the friendly name.
		/// </summary>
		/// <param name="sPageUrl">The URL of the WebWizard Page</param>
        public void Add(string sPageUrl)
        {
            int iPageCount = this.Count;
            // The friendly name is the page's position, so the third page added is named "2". It
            // can clash with an explicit friendly name of the same text.
            Add(sPageUrl, iPageCount.ToString());
        }
 
        /// <summary>
        /// Gets the URL of the WebWizardPage in the collection.
        /// </summary>
        /// <param name="sFriendlyName">The friendly name for the page.</param>
        /// <returns>The URL of the WebWizardPage in the collection (if found)</returns>
        public string GetURLByFriendlyName(string sFriendlyName)
        {
            foreach (string s in Keys)
            {
                // The match ignores case and the first match wins. Nothing found gives an empty
                // string.
                if (String.Compare(this[s], sFriendlyName, true) == 0)
                {
                    return s;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets the URL of the page at the given index in the Page Collection.
        /// </summary>
        /// <param name="iIndex">The index of the WebWizardPage in the collection</param>
        /// <returns>The URL of the WebWizardPage in the collection</returns>
        public string GetURLByPageIndex(int iIndex)
        {
            return (this.Keys[iIndex]);
        }

		/// <summary>
		/// Gets the index of the WebWizardPage in the collection.
		/// </summary>
		/// <param name="sFriendlyName">The friendly name for the page.</param>
		/// <returns>The index of the WebWizardPage in the collection (if found)</returns>
		public int GetPageIndexByFriendlyName(string sFriendlyName)
		{ 
			//parse the collection keys to get the index of the friendly name
			for(int i=0;i<this.Keys.Count;i++)
			{
				// The match ignores case and the first match wins. Nothing found gives -1.
				if (String.Compare(this[i] , sFriendlyName, true) == 0)
				{
					return i ;
				}
			}

			return -1;
		}
	}

	#region WebWizard Button Class

	/// <summary>
	/// A wizard button - the exact functionality as that of a html button. Typos intentional to distinguish the two.
	/// </summary>
	public class WizardButton
    {
		private HtmlButton m_btnDummy ;
		private string strAccessKey="";
		private bool bVisible=true;
		private bool bEnabled=true;
		private string strOnClientClick="";
		private bool bRequiresPostBack=false;
        /// <summary>
        /// Default Contructor
        /// </summary>
        public WizardButton ()
        {
            m_btnDummy = new HtmlButton() ;
        }

		/// <summary>
		/// Constructor sets the inner html of the button.
		/// </summary>
		/// <param name="sInnerHTML">The inner html of the button.</param>
        public WizardButton (string sInnerHTML) : this()
		{

            this.InnerHTML = sInnerHTML;
		}

		/// <summary>
		/// Constructor sets the inner html and the access key of the button.
		/// </summary>
		/// <param name="sInnerHTML">The inner html of the button.</param>
		/// <param name="sAccessKey">The double/single letter access key</param>
        public WizardButton (string sInnerHTML,string sAccessKey) : this()
		{
            this.InnerHTML = sInnerHTML;
			this.strAccessKey = sAccessKey;
		}

		/// <summary>
		/// Calculate the width of the button.
		/// </summary>
		/// <param name="sButtonText">The inner html of the button.</param>
		/// <param name="iMinimumWidth">The minimum width of the button.</param>
		/// <returns>The widht of the button.</returns>
		internal static float CalculateButtonWidth(string sButtonText, int iMinimumWidth)
		{
			// Only the exact lower-case u, b and i tags are stripped. Any other markup is measured
			// as literal text.
			string sTempString=sButtonText;
			sTempString=sTempString.Replace("<u>","");
			sTempString=sTempString.Replace("</u>","");
			sTempString=sTempString.Replace("<b>","");
			sTempString=sTempString.Replace("</b>","");
			sTempString=sTempString.Replace("<i>","");
			sTempString=sTempString.Replace("</i>","");
			// The text is measured in Verdana 14 on a 1x1 bitmap, and the result is never below
			// iMinimumWidth.
			System.Drawing.Font objSysFont=new System.Drawing.Font("Verdana",14);
			System.Drawing.Bitmap objBitmap=new System.Drawing.Bitmap(1,1,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			System.Drawing.Graphics objGraphics=System.Drawing.Graphics.FromImage(objBitmap);
			System.Drawing.SizeF oTextSize=objGraphics.MeasureString(sTempString,objSysFont);
			float fWidth = oTextSize.Width > iMinimumWidth  ?  oTextSize.Width : iMinimumWidth;
			return fWidth;
		}

		#region Public Properties

		/// <summary>
		/// Property governing the inner html of the button.
		/// </summary>
		[CommandLineArgument]        
		public string InnerHTML
        {
            get
            {
                return m_btnDummy.InnerHtml;
            }
            set
            {
                m_btnDummy.InnerHtml = value;
            }
		}

		[CommandLineArgument]        
		public string InnerText
        {
            get
            {
                return m_btnDummy.InnerText ;
            }
            set
            {
                m_btnDummy.InnerText = value;
            }
		}

		/// <summary>
		/// Property governing the access key of the button.
		/// </summary>
		[CommandLineArgument]
		public string AccessKey
		{
			get{return this.strAccessKey;}
			set{this.strAccessKey=value;}
		}

		/// <summary>
		/// Whether the button is visible or not.
		/// </summary>
		[CommandLineArgument]
		public bool Visible
		{
			get{return this.bVisible;}
			set{this.bVisible=value;}
		}

		/// <summary>
		/// Whether the button is enabled or not.
		/// </summary>
		[CommandLineArgument]
		public bool Enabled
		{
			get{return this.bEnabled;}
			set{this.bEnabled=value;}
		}
		
		/// <summary>
		/// The client side click event handler.
		/// </summary>
		[CommandLineArgument]
		public string OnClientClick
		{
			get{return this.strOnClientClick;}
			set{this.strOnClientClick=value;}
		}

		/// <summary>
		/// Whether the click of this button will initiate a postback or not.
		/// </summary>
		[CommandLineArgument]
		public bool RequiresPostBack
		{
			get{return this.bRequiresPostBack;}
			set{this.bRequiresPostBack=value;}
		}
		#endregion Public Properties

		#region Event / Event Handlers

        /// <summary>
        /// The server side click event delegate. The return value of the function if true allows continuation of the WebWizard command, 
		/// aborts it if it is false.
        /// </summary>
        public delegate bool WizardNavigationEventHandler();

        /// <summary>
        /// The server side click event. Occurs when user taps on the button.
        /// </summary>
        public event WizardNavigationEventHandler ServerClick;

		/// <summary>
		/// With no subscriber, navigation proceeds. With several subscribers, the multicast
		/// delegate returns the last handler's result.
		/// </summary>
		internal bool RaiseServerClick ()
		{
			if (ServerClick != null)
				return ServerClick();
			else
				return true;
		}
		#endregion Event / Event Handlers

	}
	#endregion WebWizard Button Class
}
