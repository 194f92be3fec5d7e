/*
 * Provides the general tab for editing a package: name, description, publisher, version and
 * language, plus source location, purge and installer settings held by a child control. Page_Init
 * fills labels, tooltips and access keys from resources, and Page_Load takes the package from the
 * host SVPackageUI page, loads its fields into the controls on the first request and hands the
 * view-state installer table to the child control. Page_PreRender sets permission-based enabling
 * and copies the installer table back from the child after a location change or an info click. The
 * host calls SetPackage to validate the input and write it into an SVPackage, splitting a Local or
 * Unc path into folder and .VSA file name.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.ComponentModel;
using System.Data.SqlClient;

using Brareza.Common;
using Brareza.Common.UI;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;

using Brareza.SV.Resources;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems;

using System.Collections.Generic;

namespace Brareza.SV.Web.Controls
{
	/// <summary>
	/// Every member that casts Page assumes the host is an SVPackageUI, and members reading
	/// m_packageItem need Page_Load to have run first in the request.
	/// </summary>
	public abstract class pkgPackage : UserControl
	{
        protected HtmlTableRow trDistribution2;
        protected Label lblFilesDownloading;

        #region Page Footer

        protected Label lblLanguage;
        protected Label lblPublisher;
        protected Label lblVersion;
        protected TextBox tbLanguage;
        protected TextBox tbPublisher;
        protected TextBox tbVersion;
		
      #endregion
		
		#region Page Footer 2
		
        protected System.Web.UI.WebControls.Label lblPackageType;
        protected System.Web.UI.HtmlControls.HtmlSelect ddPackageType;
        public ctrlNameDescription ctrlNameDesc;
            
        #endregion

        public ctrlPackageSourceLocationPurgingOption ctrlPackageSourceLocationPurgingOption;

		
		/// <summary>
		/// Reassigned from the host page in every Page_Load, so it is null only before Load runs;
		/// the control does not persist it between postbacks itself.
		/// </summary>
		SVPackage			m_packageItem = null;

        protected Panel pnlFilesDownloading;

        #region Web Form Designer generated code

		/// <summary>
		/// Created in Page_Init and used by the Load error handler, PreRender and SetPackage's
		/// error messages, so none of these can run before Init.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr;

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent subscribes Page_Init to the Init event before this call, which
			// is what raises Init, so the order matters for Page_Init to run at all.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///	</summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
            this.Init += new EventHandler(Page_Init);
			this.PreRender += new System.EventHandler(this.Page_PreRender);            
		}
		#endregion

		public System.Guid SVLayerGuid
		{
			get
			{
				// Throws NullReferenceException if read before Page_Load has set m_packageItem.
				return m_packageItem.SVLayerGuid;
			}
		}

		public string PackageName
		{
			get
			{
				return ctrlNameDesc.Name;
			}
		}

        public bool IsAnyFileHidden
        {
            get { return ctrlPackageSourceLocationPurgingOption.IsAnyFileHidden; }
            set { ctrlPackageSourceLocationPurgingOption.IsAnyFileHidden = value; }
        }

        public string PackageLocation
        {
            get { return ctrlPackageSourceLocationPurgingOption.PackageLocation; }
        }

        public SourceType PackageSourceType
        {
            get
            {
                string strPackageSourceLocation = ctrlPackageSourceLocationPurgingOption.PackageSourceLocation;
                // The child control holds the source type as the enum's decimal value (LoadPackage
                // formats it with "d"); Enum.Parse accepts that, but throws on an empty or
                // unrecognised string.
                return (SourceType)Enum.Parse(typeof(SourceType), strPackageSourceLocation);
            }
        }

        public PackageType PackageType
        {
            get
            {
                // Fixed value, which is why Page_Init hides the package type label and selector.
                return PackageType.Transfer;
            }
        }
        
        //set and get 'Installer Actions' table
        public DataTable PackageInstaller
        {
            get
            {
                // Stored in view state so the table survives postbacks without reloading the
                // package.
                if (this.ViewState["vPackageInstaller"] != null)
                {
                    return (DataTable)this.ViewState["vPackageInstaller"];
                }
                // A fresh empty table is returned but not stored, so changes to it are lost unless
                // it is assigned back through the setter.
                return new DataTable();
            }
            set
            {
                this.ViewState["vPackageInstaller"] = value;
            }
        }

        private bool HaveWritePermission
        {
            get
            {
                // Throws InvalidCastException when the control is hosted on any other page type.
                return ((SVPackageUI)Page).HaveWritePermission;
            }
        }

        #region NEW CODE


        public string HiddenFilesXmlData
        {
            // Pass-through to the child control, which owns the value.
            get { return ctrlPackageSourceLocationPurgingOption.HiddenFilesXmlData; }
            set { ctrlPackageSourceLocationPurgingOption.HiddenFilesXmlData = value; }
        }

        public string PackageDirectory
        {
            get { return ctrlPackageSourceLocationPurgingOption.PackageDirectory; }
        }

        /// <summary>
        /// Gets or sets the size of the package.
        /// </summary>
        /// <value>The size of the package.</value>
        private double PackageSize
        {
            get { return ctrlPackageSourceLocationPurgingOption.PackageSize; }
            set { ctrlPackageSourceLocationPurgingOption.PackageSize = value; }            
        }

        #endregion

        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Page_Init(object sender, EventArgs e)
        {
            // Resource strings are looked up by this control's type, so every key used below must
            // exist in that resource set.
            m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(pkgPackage));
            this.lblFilesDownloading.Text = m_resMgr.GetString("lblFilesDownloading");

            lblLanguage.Text = m_resMgr.GetString("lblLanguage");
            lblPublisher.Text = m_resMgr.GetString("lblPublisher");
            lblVersion.Text = m_resMgr.GetString("lblVersion");

            // Access keys are derived from the label text, so they must be set after the labels
            // are filled from resources.
            tbLanguage.AccessKey = UIUtilities.GetAccessKey(lblLanguage.Text);
            tbPublisher.AccessKey = UIUtilities.GetAccessKey(lblPublisher.Text);
            tbVersion.AccessKey = UIUtilities.GetAccessKey(lblVersion.Text);

            // set the "tooltips" for each of the text box controls.
            tbPublisher.ToolTip = m_resMgr.GetString("tbPublisherTT");
            tbLanguage.ToolTip = m_resMgr.GetString("tbLanguageTT");
            tbVersion.ToolTip = m_resMgr.GetString("tbVersionTT");
            
            // Hidden because PackageType always reports Transfer.
            lblPackageType.Visible = false;
            ddPackageType.Visible = false;          
           
        }
        
        #region Page Load Methods

        private void Page_Load(object sender, EventArgs e)
		{
			try
			{ 
				m_packageItem = ((SVPackageUI)Page).Package;
                this.ctrlPackageSourceLocationPurgingOption.EditPageName = "SVPackage";
                // The child control receives the guid as a string.
                this.ctrlPackageSourceLocationPurgingOption.packageGuid = m_packageItem.Guid.ToString();


				// Only on the first request; on postbacks the controls keep their posted values so
				// user edits are not overwritten.
				if ( !IsPostBack && m_packageItem != null )
				{
					LoadPackage();
				}
                //Load 'Installer Actions' DataTable to ctrlPackageSourceLocationPurgingOption.ascx page.
                this.ctrlPackageSourceLocationPurgingOption.PkgInstallerDatatable = PackageInstaller;
			}
			catch (Exception ex)
			{
				((SVPackageUI)Page).SetMessage(m_resMgr.GetString("errPackageTab") + ex.Message, false);
			}
		}
		
		#endregion

		#region UI and Post Event Handlers
		
		private void Page_PreRender(object sender, EventArgs e)
		{
            // Labels are set late so they are applied on every request, postbacks included.
            ctrlNameDesc.NameLText = m_resMgr.GetString("lblName");
            ctrlNameDesc.DescriptionLText = m_resMgr.GetString("lblDescription");

			UpdateUI();

            //Copy 'Installer Actions' DataTable from ctrlPackageSourceLocationPurgingOption.ascx page.
            if (ctrlPackageSourceLocationPurgingOption.IsPackageLocationChange)
            {
                // Runs before the copy below; when both conditions hold, PackageInstaller is
                // assigned twice from the same child table.
                GetPkgInfo();
            }

            //Interact with another child user control
            if (ctrlPackageSourceLocationPurgingOption.PackageInfoClicked == true)
            {
                // Pulls back the table the child rebuilt after its package info action, so it is
                // kept in view state for the next postback.
                PackageInstaller = ctrlPackageSourceLocationPurgingOption.PkgInstallerDatatable;
            }
		}

		#endregion UI and Post Event Handlers

        #region LoadPackage
        /// <summary>
        /// Loads the package.
        /// </summary>
        public void LoadPackage()
        {
            ctrlNameDesc.Name = m_packageItem.Name;
            ctrlNameDesc.Description = m_packageItem.Description;

            if (m_packageItem.Location != "")
            {
                if (m_packageItem.SVFileName.Trim() != "")
                {
                    string CharAtEndofString = "";
                    // Takes the last character of the trimmed location to decide whether a
                    // separator is needed before the file name.
                    CharAtEndofString = m_packageItem.Location.Trim().Substring(m_packageItem.Location.Trim().Length - 1);

                    // For a Url source, PackageLocation is set further down from Location alone, with the
                    // file name appended to PackageDirectory instead.
                    if (m_packageItem.SourceType != SourceType.Url)
                    {
                        if (CharAtEndofString == @"\" || CharAtEndofString == @"/")
                        {
                            // Example: Location "C:\pkgs\" with SVFileName "app.vsa" gives
                            // "C:\pkgs\app.vsa"; Location "C:\pkgs" reaches the else branch and
                            // gives the same result.
                            ctrlPackageSourceLocationPurgingOption.PackageLocation = m_packageItem.Location + m_packageItem.SVFileName;

                        }
                        else
                        {
                            ctrlPackageSourceLocationPurgingOption.PackageLocation = m_packageItem.Location + @"\" + m_packageItem.SVFileName;
                        }
                    }
                }
                else
                {
                    // Without a file name the stored location is shown unchanged.
                    ctrlPackageSourceLocationPurgingOption.PackageLocation = m_packageItem.Location;
                }
            }

            tbPublisher.Text = m_packageItem.Publisher;
            tbVersion.Text = m_packageItem.Version;
            tbLanguage.Text = m_packageItem.Language;

            ctrlPackageSourceLocationPurgingOption.PackageDirectory = m_packageItem.PackageDirectory;

            // Whenever a file name was appended above, the child's location differs from Location,
            // so this block also runs for most saved Local and Unc packages, not only for empty
            // locations.
            if (ctrlPackageSourceLocationPurgingOption.PackageLocation != m_packageItem.Location || m_packageItem.Location == "" || ctrlPackageSourceLocationPurgingOption.PackageDirectory != m_packageItem.PackageDirectory)
            {
                // Set to an empty string rather than removed, so later readers see a non-null
                // value.
                Session["dtPkgApp"] = "";

                // when checking the vsa package location, release the folder content lists from session to free memory
                var guids = ((SVPackageUI)Page).Package.GetProgramGuids();
                string sessionVar = "";
                foreach (Guid tempGuid in guids)
                {
                    // Key example: "PrgApplications" followed by the program guid in lowercase;
                    // the same key form is cleared in GetPkgInfo.
                    sessionVar = "PrgApplications" + tempGuid.ToString().ToLower();
                    if (Session[sessionVar] != null)
                        Session.Remove(sessionVar);
                }
            }

            // An unset source type (the enum's default value) is shown as Local, so the child
            // always gets a concrete type.
            if (m_packageItem.SourceType == default(SourceType))
            {
                ctrlPackageSourceLocationPurgingOption.PackageSourceLocation = Enum.Format(typeof(SourceType), SourceType.Local, "d");
            }
            else
            {
                ctrlPackageSourceLocationPurgingOption.PackageSourceLocation = Enum.Format(typeof(SourceType), m_packageItem.SourceType, "d");
            }

            // For a Url source the location shown is the base address with a trailing slash, and
            // the directory shown includes the file name.
            if (m_packageItem.SourceType == SourceType.Url)
            {
                if (m_packageItem.Location.EndsWith("/"))
                    ctrlPackageSourceLocationPurgingOption.PackageLocation = m_packageItem.Location;
                else
                    ctrlPackageSourceLocationPurgingOption.PackageLocation = m_packageItem.Location + @"/";

                ctrlPackageSourceLocationPurgingOption.PackageDirectory = m_packageItem.PackageDirectory + m_packageItem.SVFileName;

                if (m_packageItem.PackageDirectory.EndsWith("\\"))
                {
                    ctrlPackageSourceLocationPurgingOption.PackageDirectory = m_packageItem.PackageDirectory + m_packageItem.SVFileName;
                }
                else
                {
                    // Example: PackageDirectory "D:\cache" and SVFileName "app.vsa" give
                    // "D:\cache\app.vsa"; "D:\cache\" skips the extra backslash.
                    ctrlPackageSourceLocationPurgingOption.PackageDirectory = m_packageItem.PackageDirectory + @"\" + m_packageItem.SVFileName;
                }
            }

            // Stored as text in the child; SetPackage converts it back with Convert.ToInt32.
            ctrlPackageSourceLocationPurgingOption.PackageRemove = m_packageItem.DeleteAfterInterval.ToString();
            //Load 'Installer Actions' DataTable to ctrlPackageSourceLocationPurgingOption.ascx page.
            PackageInstaller = ctrlPackageSourceLocationPurgingOption.PkgInstallerDatatable;
        }
        #endregion

        /// <summary>
        /// Sets the package.
        /// </summary>
        /// <param name="pkgItem">The PKG item.</param>
        public void SetPackage(ref SVPackage pkgItem)
        {
            Uri pkgUri = null;
            // Both child validations run before any field of pkgItem is written; exceptions thrown
            // here or below propagate to the caller.
            CheckMandatory();

            pkgItem.Name = ctrlNameDesc.Name.Trim();
            pkgItem.Description = ctrlNameDesc.Description.Trim();
            pkgItem.Publisher = tbPublisher.Text.Trim();
            pkgItem.Version = tbVersion.Text.Trim();
            pkgItem.Language = tbLanguage.Text.Trim();

            SourceType sourceType = (SourceType)Enum.Parse(typeof(SourceType), ctrlPackageSourceLocationPurgingOption.PackageSourceLocation);
            if (sourceType == SourceType.Empty)
            {
                pkgItem.SourceType = SourceType.Empty;
            }
            if (sourceType == SourceType.Local)
            {
                pkgItem.SourceType = SourceType.Local;

                // new Uri needs an absolute path and throws UriFormatException otherwise;
                // "C:\pkgs\app.vsa" is a non-UNC file URI and passes, while
                // "\\server\share\app.vsa" is rejected with errLocalOnly.
                pkgUri = new Uri(ctrlPackageSourceLocationPurgingOption.PackageLocation.Trim());

                if (pkgUri.IsFile && !pkgUri.IsUnc)
                { }
                else throw new BrireRenException(m_resMgr.GetString("errLocalOnly"));
            }
            if (sourceType == SourceType.Unc)
            {
                pkgItem.SourceType = SourceType.Unc;

                pkgUri = new Uri(ctrlPackageSourceLocationPurgingOption.PackageLocation.Trim());

                // Only UNC paths pass, so a local drive path chosen under Unc throws errUncOnly.
                if (pkgUri.IsUnc)
                { }
                else throw new BrireRenException(m_resMgr.GetString("errUncOnly"));
            }
            if (sourceType == SourceType.Url)
            {
                pkgItem.SourceType = SourceType.Url;
            }
            if (sourceType != SourceType.Empty)
            {
                // Convert.ToInt32 throws FormatException for non-numeric text and returns 0 for
                // null.
                pkgItem.DeleteAfterInterval = Convert.ToInt32(ctrlPackageSourceLocationPurgingOption.PackageRemove);
            }

            if (sourceType == SourceType.Local || sourceType == SourceType.Unc || sourceType == SourceType.Url)
            {
                pkgItem.Location = ctrlPackageSourceLocationPurgingOption.PackageLocation;
            }
            else
            {
                // Empty source type clears the location.
                pkgItem.Location = string.Empty.Trim();
            }

            if (sourceType == SourceType.Url)
            {
                // Only Url packages keep a package directory; every other type clears it.
                pkgItem.PackageDirectory = ctrlPackageSourceLocationPurgingOption.PackageDirectory.Trim();
            }
            else
            {
                pkgItem.PackageDirectory = string.Empty.Trim();
            }

            // The file name is the tail of the path after the last backslash or slash, collected
            // by walking the reversed string until the first separator.
            if (sourceType == SourceType.Unc || sourceType == SourceType.Local)
            {
                //TrimReverse package path - start

                char[] charArray = pkgItem.Location.ToCharArray();
                Array.Reverse(charArray);
                string sReverse = new string(charArray);

                string fileName = "";

                for (int i = 0; i < sReverse.Length; i++)
                {
                    // Example: "C:\pkgs\app.vsa" reversed is "asv.ppa\sgkp\:C", so the loop
                    // collects "asv.ppa" and stops at the backslash; reversing again gives
                    // "app.vsa".
                    if (sReverse.Substring(i, 1).ToString() == @"\" || sReverse.Substring(i, 1).ToString() == @"/")
                    {
                        break;
                    }

                    fileName += sReverse.Substring(i, 1).ToString();
                }

                charArray = fileName.ToCharArray();
                Array.Reverse(charArray);

                pkgItem.SVFileName = new string(charArray);
                //TrimReverse package path - end

                //Validate SVFileName : begin
                if (pkgItem.SVFileName.Length > 4 && pkgItem.SVFileName.Substring(pkgItem.SVFileName.Length - 4).ToUpper() == ".VSA")
                { }
                else
                {
                    // The name must be longer than four characters and end in ".VSA" in any case;
                    // it is cleared before throwing so pkgItem does not keep the rejected name.
                    pkgItem.SVFileName = "";
                    throw new BrireRenException(m_resMgr.GetString("PleaseSelectVSAFile"));
                }
                //Validate SVFileName : end

                pkgItem.Location = pkgItem.Location.Replace(pkgItem.SVFileName, "");
                // After the file name is removed, the last character (the separator) is dropped:
                // "C:\pkgs\app.vsa" becomes "C:\pkgs\" and then "C:\pkgs".
                pkgItem.Location = pkgItem.Location.Substring(0, pkgItem.Location.Length - 1);
            }

            // Always written as Transfer, matching the read-only PackageType property.
            pkgItem.PackageType = PackageType.Transfer;
        }

        #region Pre-Render, Pre-Post Method Calls

        /// <summary>
        /// Checks the mandatory.
        /// </summary>
        private void CheckMandatory()
        {
            // Validates name and description first, then the source location settings.
            ctrlNameDesc.CheckMandatory();
            //We moved validation of ctrlPackageSourceLocationPurgingOption biz. logic. here.
            //In this way he control is more self-contained.
            ctrlPackageSourceLocationPurgingOption.Validate();
        }
        #endregion

        private void UpdateUI()
		{        
			// Read once because each read casts the host page.
			bool bHaveWritePermission = HaveWritePermission;

            ctrlNameDesc.UpdateUI(bHaveWritePermission);
            ctrlNameDesc.ShowPriority = false;

			tbPublisher.Enabled = bHaveWritePermission;
            tbVersion.Enabled = bHaveWritePermission;
            tbLanguage.Enabled = bHaveWritePermission;           
			        
			// Without a package the control is treated as not replicating, so editing stays
			// available.
			bool bNotReplicating = m_packageItem != null? !m_packageItem.IsReplicating : true;

            this.ctrlPackageSourceLocationPurgingOption.UpdateUI(bHaveWritePermission, bNotReplicating);

			// The downloading notice is shown only while the package is replicating.
			pnlFilesDownloading.Visible = !bNotReplicating;
		}
        #region private void GetPkgInfo()
        /// <summary>
        /// Called when package location gets updated, no matter successed or not.
        /// reset some values
        /// </summary>
        private void GetPkgInfo()
        {
            // Refreshes the view-state table from the child, then drops the cached per-program
            // lists so they are rebuilt for the new location.
            PackageInstaller = ctrlPackageSourceLocationPurgingOption.PkgInstallerDatatable;

            // when checking the vsa package location, release the folder content lists from session to free memory
            var guids = ((SVPackageUI)Page).Package.GetProgramGuids();
            string sessionVar = "";
            foreach (Guid tempGuid in guids)
            {
                // Same key form as in LoadPackage; absent entries are skipped.
                sessionVar = "PrgApplications" + tempGuid.ToString().ToLower();
                if (Session[sessionVar] != null)
                    Session.Remove(sessionVar);
            }
        }
        #endregion

    }
}
