/*
 * Edits a software-delivery package's advanced settings: display name and description, status
 * events, an alternate client download folder and package server targets. It must be hosted on an
 * SVPackageUI page, whose package and permission it reads through casts. Page_Init loads captions,
 * and Page_Load takes the package from the page and configures the package server control. On the
 * first request Page_Load also copies the package into the inputs. PreRender applies labels and
 * write permission. SetPackage copies the inputs back into a package after checking the mandatory
 * fields.
 */
using System;
using System.Resources;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.SV.Constants;
using Brareza.SV.Resources;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.Common;

namespace Brareza.SV.Web.Controls
{
    /// <summary>
    ///		Summary description for _Advanced.
    /// </summary>
    public class pkgAdvanced : System.Web.UI.UserControl
    {
        #region Controls
        protected System.Web.UI.WebControls.CheckBox cbEnablePackageStatus;
        protected System.Web.UI.WebControls.CheckBox cbAlternateDownload;
        protected System.Web.UI.WebControls.TextBox tbAlternateDownload;
        protected ctrlNameDescription ctrlNameDesc;
        protected ctrlPackageServer ctrlPackageServer;
        #endregion

        /// <summary>
        /// This is created in Page_Init, so it is already set when Page_Load's error handler and
        /// PreRender use it.
        /// </summary>
        private ResourceManager m_resMgr;
        /// <summary>
        /// Read from the host page on every Load and used by LoadPackage and the package server
        /// control.
        /// </summary>
        private SVPackage m_packageItem = null;

        /// <summary>
        /// Control initialisation
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.Init += new System.EventHandler(this.Page_Init);
            this.PreRender += new System.EventHandler(this.Page_PreRender);
        }

        #region Properties

        /// <summary>
        /// The cast throws InvalidCastException if the control sits on any other page type.
        /// </summary>
        private bool HaveWritePermission()
        {
            SVPackageUI page = (SVPackageUI)Page;
            return page.HaveWritePermission;
        }

        #endregion

        private void Page_Init(object sender, System.EventArgs e)
        {
            try
            {
                // ASP.NET runs a generated subclass of this control, so BaseType points back to
                // pkgAdvanced and the resources are looked up for this class.
                m_resMgr = new Brareza.NS.Utilities.BrarezaResourceManager(GetType().BaseType);

                cbAlternateDownload.Text = m_resMgr.GetString("lblAlternateDownload");
                cbEnablePackageStatus.Text = m_resMgr.GetString("lblPSEE");

                cbAlternateDownload.AccessKey = UIUtilities.GetAccessKey(cbAlternateDownload.Text);
                cbEnablePackageStatus.AccessKey = UIUtilities.GetAccessKey(cbEnablePackageStatus.Text);

                cbAlternateDownload.ToolTip = m_resMgr.GetString("cbAlternateDownloadTT");
                cbEnablePackageStatus.ToolTip = m_resMgr.GetString("cbEnablePackageTT");
                tbAlternateDownload.ToolTip = m_resMgr.GetString("tbAlternateDownloadTT");
            }
            catch (Exception exc)
            {
                // Only the message is logged; the control keeps loading.
                Brareza.NS.Logging.EventLog.ReportError(exc.Message);
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                m_packageItem = ((SVPackageUI)Page).Package;

                //Add package, SMP not yet fully support

                if (((SVPackageUI)Page).PackageSourceType == SourceType.SMP)
                { //if the package is from SMP, hide the AllPackageServer Can do package during the migration process.
                    // The flag is cleared on the package taken from the page before it is handed
                    // to the package server control below.
                    m_packageItem.AllPackageServers = false;
                }

                ctrlPackageServer.UIMode = UIMode.Edit;
                ctrlPackageServer.PackageSourceType = ((SVPackageUI)Page).PackageSourceType;
                ctrlPackageServer.EditPageName = "packages2";

                // Loading only on the first request keeps the user's posted edits from being
                // replaced by stored values.
                if (!IsPostBack &&  m_packageItem != null)
                {
                    LoadPackage();
                }

                // The server control gets the package on every request, postbacks included.
                if (m_packageItem != null)
                {
                    ctrlPackageServer.PackageItem = m_packageItem;
                }
            }
            catch (Exception exc)
            {
                Brareza.NS.Logging.EventLog.ReportError(exc.Message);
                ((SVPackageUI)Page).SetMessage(m_resMgr.GetString("errAdvancedLoad") + exc.Message, false);
            }
        }

        private void Page_PreRender(object sender, System.EventArgs e)
        {
            ctrlNameDesc.NameLText = m_resMgr.GetString("lblFriendlyName");
            ctrlNameDesc.DescriptionLText = m_resMgr.GetString("lblFriendlyDescription");

            // Running this in PreRender means the enabled state is set after any postback event
            // handlers.
            UpdateUI();
        }

        public void LoadPackage()
        {
            cbEnablePackageStatus.Checked = m_packageItem.StatusEventsEnabled;

            // Set package server destination
            ctrlPackageServer.PackageDestination = m_packageItem.PackageServerLocation;

            ctrlNameDesc.Name = m_packageItem.DisplayName;
            ctrlNameDesc.Description = m_packageItem.DisplayDescription;

            // A non-empty destination ticks the checkbox and fills the box; an empty string
            // unticks it and clears the box.
            if (m_packageItem.DestinationOnClient.Length > 0)
            {
                cbAlternateDownload.Checked = true;
                tbAlternateDownload.Text = m_packageItem.DestinationOnClient;
            }
            else
            {
                cbAlternateDownload.Checked = false;
                tbAlternateDownload.Text = "";
            }
        }

        public void SetPackage(ref SVPackage pkgItem)
        {
            // This throws before any field is written, so a failed check leaves pkgItem unchanged.
            CheckMandatory();

            pkgItem.DisplayName = ctrlNameDesc.Name;
            pkgItem.DisplayDescription = ctrlNameDesc.Description;
            pkgItem.StatusEventsEnabled = cbEnablePackageStatus.Checked;
            // An unticked checkbox saves an empty string whatever the box holds; a ticked one
            // saves the trimmed text, so "  D:\pkg " becomes "D:\pkg".
            pkgItem.DestinationOnClient = cbAlternateDownload.Checked ? tbAlternateDownload.Text.Trim() : "";
            pkgItem.PackageServerLocation = ctrlPackageServer.PackageDestination.Trim();
            pkgItem.AllPackageServers = false;
            pkgItem.PackageServerGuids.Clear();

            // The flag and list are reset above, then taken from the server control.
            pkgItem.AllPackageServers = ctrlPackageServer.AllPkgServers;
            if (!pkgItem.AllPackageServers)
            {
                pkgItem.PackageServerGuids.Clear();
                GuidCollection Collection = ctrlPackageServer.SelectedPackageServerGuids;

                for (int i = 0; i < Collection.Count; i++)
                {
                    pkgItem.PackageServerGuids.Add(Collection[i]);
                }

                // this may update the control so we need to get the latest data. *required
                StringCollection messages = new StringCollection();
                // Validation runs after the GUIDs are copied. On failure the first message is
                // shown and the fields already assigned stay set on pkgItem.
                if (!ctrlPackageServer.Validate(messages))
                {
                    ((SVPackageUI)Page).SetMessage(messages[0], true);
                    return;
                }
            }
            else
            {
                // In all-servers mode the GUID list is always left empty.
                if (pkgItem.PackageServerGuids.Count > 0)
                {
                    pkgItem.PackageServerGuids.Clear();
                }
            }
        }

        #region Functions

        /// <summary>
        /// Check the mandatory entries
        /// </summary>
        private void CheckMandatory()
        {
            // Text made only of whitespace counts as empty once trimmed.
            if (cbAlternateDownload.Checked && tbAlternateDownload.Text.Trim().Length <= 0)
            {
                throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errNoDestOnClient"));
            }
        }

        private void UpdateUI()
        {
            bool bHaveWritePerm = HaveWritePermission();
            ctrlNameDesc.UpdateUI(bHaveWritePerm);
            // Priority is always hidden on this tab, whatever the permission.
            ctrlNameDesc.ShowPriority = false;

            cbAlternateDownload.Enabled = bHaveWritePerm;
            cbEnablePackageStatus.Enabled = bHaveWritePerm;
            tbAlternateDownload.Enabled = bHaveWritePerm;
        }
        #endregion

    }
}
