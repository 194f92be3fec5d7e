using System;
using System.Web;
using Brareza.SV.Web.Wizard;
using Xunit;

namespace Brareza.Tests
{
    public class SVWebTests
    {
        // The markup's controls are absent here (its AutoEventWireup is false too): the step skips
        // Init and, on Load, runs what the wizard does with its state on each request (the PageSave
        // handler, then the persister), and a later step reading it back as the Summary and
        // CollectionSchedule steps do.
        private class PackageStep : wizSVPackage
        {
            public wizSVPackage SeenByLaterStep = new wizSVPackage();

            protected override bool SupportAutoEvents { get { return false; } }

            protected override void OnInit(EventArgs e) { }

            protected override void OnLoad(EventArgs e)
            {
                SavePage();
                m_bPkgExisting = false;
                SavePage("Package", this);
                LoadPage("Package", SeenByLaterStep);
            }
        }

        [Fact]
        public void PackageStepBeforeTheScheduleStepLeavesFinishOffAndHandsItsChoiceToTheLaterSteps()
        {
            PackageStep step = new PackageStep();
            step.InstanceGuid = Guid.NewGuid();
            TestWebContext.Start("http://127.0.0.1/Brareza/SV/Wizard/wizSVPackage.aspx", "InstanceGuid=" + step.InstanceGuid.ToString("B"));
            try
            {
                step.ProcessRequest(HttpContext.Current);
            }
            finally
            {
                HttpContext.Current = null;
            }

            // No collection was chosen yet (the CollectionSchedule step was never shown).
            Assert.False(step.WizardFinish.Enabled);
            Assert.False(step.SeenByLaterStep.m_bPkgExisting);
        }
    }
}
