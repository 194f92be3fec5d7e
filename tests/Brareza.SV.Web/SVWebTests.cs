using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.NS.UI.Controls;
using Brareza.SV.Web.Controls;
using Brareza.SV.Web.ManageSV;
using Brareza.SV.Web.Wizard;
using Xunit;

namespace Brareza.Tests
{
    public class SVWebTests
    {
        // The markup's controls are absent here (its AutoEventWireup is false too): the step makes the
        // ones the new-package path uses and skips Init. On Load it runs what the wizard does on a run's
        // first request (the PageSave handler, then Page_Load), then, as on the post of a new location,
        // the PreRender handler, saves its state and lets a later step read it back as the Summary and
        // CollectionSchedule steps do.
        private class PackageStep : wizSVPackage
        {
            public wizSVPackage SeenByLaterStep = new wizSVPackage();
            private readonly string m_archive;

            public PackageStep(string archive)
            {
                m_archive = archive;
                rdoPkgExisting = new RadioButton();
                rdoPkgNew = new RadioButton();
                SVPackageTree = new TreeViewCtrl3();
                ddPrograms = new DropDownList();
                tbPackageGuid = new HtmlInputHidden();
                tbProgramGuid = new HtmlInputHidden();
                tbHdnPackageLocation = new HtmlInputHidden();
                ctrlPackageSourceLocationPurgingOption = new SourceControl();
                ctrlProgramExecutionProperty = new ProgramControl();
            }

            public string ShownProgram { get { return tbProgramGuid.Value; } }

            public TextBox CommandLine { get { return (TextBox)ctrlProgramExecutionProperty.FindControl("tbCommandLine"); } }

            protected override bool SupportAutoEvents { get { return false; } }

            protected override void OnInit(EventArgs e) { }

            protected override void OnLoad(EventArgs e)
            {
                SavePage();
                Handle("Page_Load");
                m_bPkgExisting = false;
                m_strPackageLocation = ctrlPackageSourceLocationPurgingOption.PackageLocation = m_archive;
                ctrlPackageSourceLocationPurgingOption.IsPackageLocationChange = true;
                Handle("Page_PreRender");
                SavePage("Package", this);
                LoadPage("Package", SeenByLaterStep);
            }

            private void Handle(string handler)
            {
                typeof(wizSVPackage).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { this, EventArgs.Empty });
            }
        }

        private class SourceControl : ctrlPackageSourceLocationPurgingOption
        {
            public SourceControl()
            {
                ddPDM = new DropDownList { ID = "ddPDM" };
                Controls.Add(ddPDM);
                ddRemoveTime = new DropDownList();
                tbPackageLocation = new TextBox();
                tbPackageDirectory = new TextBox();
                hidPackageSource = new HtmlInputHidden();
                lblDlRemoveTime = new Label();
            }
        }

        private class ProgramControl : ctrlProgramExecutionProperty
        {
            public ProgramControl()
            {
                tbCommandLine = new TextBox { ID = "tbCommandLine" };
                Controls.Add(tbCommandLine);
                tbEstDiskSpace = new TextBox();
                tbEstRunTime = new HtmlInputText();
                tbTerminateAfter = new HtmlInputText();
                lblCommandLine = new Label();
            }
        }

        [Fact]
        public void PackageStepMakesANewPackageFromALayerArchiveAndHandsItToTheLaterStepsWithFinishOff()
        {
            Guid layerGuid = Guid.NewGuid();
            string archive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vsa");
            using (ZipArchive zip = new ZipArchive(File.Create(archive), ZipArchiveMode.Create))
            {
                WriteEntry(zip, "main.layer", "Notepad Plus\r\n" + layerGuid + "\r\n0\r\n");
                WriteEntry(zip, "peer.layer", "Notepad Plus peer\r\n" + Guid.NewGuid() + "\r\n1\r\n");
            }
            PackageStep step = new PackageStep(archive);
            step.InstanceGuid = Guid.NewGuid();
            TestWebContext.Start("http://127.0.0.1/Brareza/SV/Wizard/wizSVPackage.aspx", "InstanceGuid=" + step.InstanceGuid.ToString("B"));
            try
            {
                step.ProcessRequest(HttpContext.Current);
            }
            finally
            {
                HttpContext.Current = null;
                File.Delete(archive);
            }

            // No collection was chosen yet (the CollectionSchedule step was never shown).
            Assert.False(step.WizardFinish.Enabled);
            wizSVPackage later = step.SeenByLaterStep;
            Assert.False(later.m_bPkgExisting);
            Assert.NotNull(later.m_AdvItem);
            // The package takes the layer's name; a layer of type 0 gets the fifteen programs, the
            // last made one shown, its command line naming the layer and the package's cache folder.
            Assert.Equal("Notepad Plus", later.m_PackageItem.Name);
            Assert.Equal(15, later.m_editedPrograms.Count);
            Assert.Equal(later.m_editedPrograms[new Guid(later.m_ProgramGuids[14])].Guid, new Guid(step.ShownProgram));
            Assert.Contains(layerGuid + " IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\" + later.m_PackageItem.Guid.ToString("B") + "\\Cache\\" + Path.GetFileName(archive) + "\"", step.CommandLine.Text);
            Assert.True(step.CommandLine.Enabled);
        }

        // The markup's grid columns are absent here: each row's first cell holds a literal and a check box
        // valued with the trustee's name, as the control reads it.
        private class TrusteeColumn : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlInputCheckBox cb = new HtmlInputCheckBox();
                cb.DataBinding += (s, e) => cb.Value = (string)((DataRowView)((DataGridItem)cb.NamingContainer).DataItem)[0];
                container.Controls.Add(new LiteralControl());
                container.Controls.Add(cb);
            }
        }

        private class PortalSettings : ctrlSoftwarePortalSettings
        {
            public PortalSettings()
            {
                dgInstallSoftware = new DataGrid { AutoGenerateColumns = false };
                dgInstallSoftware.Columns.Add(new TemplateColumn { ItemTemplate = new TrusteeColumn() });
                hdnACETrusteesIS = new HtmlInputHidden();
                lblISNoData = new Label();
            }

            public DataGrid Grid { get { return dgInstallSoftware; } }
        }

        [Fact]
        public void RemoveTakesTheCheckedTrusteeOutOfTheInstallSoftwareGrid()
        {
            PortalSettings settings = new PortalSettings();
            DataSet trustees = new DataSet();
            trustees.Tables.Add("InstallSoftware").Columns.Add("Install Software");
            foreach (string name in new[] { "BUILTIN\\Administrators", "BUILTIN\\Users", "NT AUTHORITY\\SYSTEM" })
                trustees.Tables[0].Rows.Add(name);
            settings.ISViewState = trustees;
            settings.Grid.DataSource = trustees;
            settings.Grid.DataBind();
            ((HtmlInputCheckBox)settings.Grid.Items[1].Cells[0].Controls[1]).Checked = true;

            typeof(ctrlSoftwarePortalSettings).GetMethod("imgBtnRemoveInstallSoftware_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settings, new object[] { null, null });

            Assert.Equal(new[] { "BUILTIN\\Administrators", "NT AUTHORITY\\SYSTEM" }, settings.ISViewState.Tables[0].Rows.Cast<DataRow>().Select(row => (string)row[0]));
            Assert.Equal(2, settings.Grid.Items.Count);
        }

        // Init (which wires the handlers) is skipped; Load applies one posted layer row as a click on Apply does.
        private class ShowStatePage : manageShowSVState
        {
            public ShowStatePage()
            {
                txtTaskName = new HtmlInputHidden { Value = "Office@" };
                txtSVState = new HtmlInputHidden { Value = "Activate@" };
                txtSVStateOriginal = new HtmlInputHidden { Value = "Inactive@" };
                txtSVGuid = new HtmlInputHidden { Value = Guid.NewGuid() + "@" };
                errorControl = new ErrorCtrl();
            }

            public ErrorCtrl Errors { get { return errorControl; } }

            protected override void OnInit(EventArgs e) { }

            protected override void OnLoad(EventArgs e)
            {
                typeof(manageShowSVState).GetMethod("btnOk_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { this, e });
            }
        }

        [Fact]
        public void ApplyThatFailsShowsTheErrorInsteadOfClosingTheWindow()
        {
            ShowStatePage page = new ShowStatePage();
            TestWebContext.Start("http://127.0.0.1/Brareza/SV/ManageSV/manageShowSVState.aspx", "itemGuid=" + Guid.NewGuid());
            HttpContext context = HttpContext.Current;
            try
            {
                // The item is read from the database, which no server answers here.
                page.ProcessRequest(context);
            }
            finally
            {
                HttpContext.Current = null;
            }

            Assert.Null(context.Response.RedirectLocation);
            Assert.Single(page.Errors.ErrorsMessages);
        }

        // Init is skipped; Load reads the selected packages' layer states as the first request does.
        private class PackagesPage : managePackage2
        {
            public PackagesPage() { errorControl = new ErrorCtrl(); }

            public ErrorCtrl Errors { get { return errorControl; } }

            protected override void OnInit(EventArgs e) { }

            protected override void OnLoad(EventArgs e)
            {
                typeof(managePackage2).GetMethod("PopulateSVStatusInfoDataSet", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            }
        }

        [Fact]
        public void ReadingTheSelectedPackagesThatFailsShowsTheError()
        {
            PackagesPage page = new PackagesPage();
            TestWebContext.Start("http://127.0.0.1/Brareza/SV/ManageSV/managePackage2.aspx", "itemGuid=" + Guid.NewGuid() + "," + Guid.NewGuid());
            try
            {
                // No database server answers here, so reading the selection fails.
                page.ProcessRequest(HttpContext.Current);
            }
            finally
            {
                HttpContext.Current = null;
            }

            Assert.Single(page.Errors.ErrorsMessages);
        }

        private static void WriteEntry(ZipArchive zip, string name, string text)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }
    }
}
