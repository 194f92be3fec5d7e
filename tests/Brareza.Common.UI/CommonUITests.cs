using System;
using System.CodeDom;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common.UI;
using Brareza.Common;
using Brareza.Common.UI.Components;
using Brareza.Common.UI.Controls;
using Xunit;

namespace Brareza.Tests
{
    public class CommonUITests
    {
        private class LocalizedPage : Page
        {
            public void RaisePreRender()
            {
                OnPreRender(EventArgs.Empty);
            }
        }

        [Fact]
        public void PageLocalizationBindsLabelTextToItsKeyWhenNoResourcesExist()
        {
            LocalizedPage page = new LocalizedPage();
            Label heading = new Label { ID = "lblHeading", Text = "unbound" };
            page.Controls.Add(heading);

            Container components = new Container();
            StringLocalizationBinder binder = new StringLocalizationBinder(components);
            PageStringLocalization pageStrings = new PageStringLocalization();
            binder.LocalizationBindings.Add(new LocalizationBinding("lblHeading", "Text", "pageStrings", "lblheading.text"));
            binder.SetRootComponent(page);
            components.Add(pageStrings, "pageStrings");
            pageStrings.LoadResources(typeof(LocalizedPage));

            page.RaisePreRender();

            Assert.Equal("lblheading.text", heading.Text);
        }
    
        [Fact]
        public void DurationPickerListsOnlyValidUnitsAndSubtractsItsDuration()
        {
            DurationPickerCtrl picker = new DurationPickerCtrl();
            picker.ValidTimeUnits = picker.ValidTimeUnits;
            Assert.Equal(7, picker.UnitsDropList.Items.Count);

            picker.ValidTimeUnits = TimeUnit.Day | TimeUnit.Week | TimeUnit.Year;
            Assert.Equal(new[] { "Day", "Week", "Year" }, new[] { picker.UnitsDropList.Items[0].Value, picker.UnitsDropList.Items[1].Value, picker.UnitsDropList.Items[2].Value });
            Assert.Equal("Week", picker.UnitsDropList.Items[1].Text);

            picker.Unit = TimeUnit.Week;
            picker.Duration = 3;
            Assert.Equal(new DateTime(2020, 3, 1), picker.GetTime(new DateTime(2020, 3, 22)));
            Assert.Throws<FormatException>(() => picker.Unit = TimeUnit.Hour);
        }

        [Fact]
        public void FilteredTextBoxChecksNumbersAgainstItsLimits()
        {
            FilteredTextBox box = new FilteredTextBox(InputFormat.Numeric) { MinimumValue = 1, MaximumValue = 10 };
            box.Text = "5";
            Assert.True(box.IsValid);
            box.Text = "50";
            Assert.False(box.IsValid);
            box.Text = "5x";
            Assert.False(box.IsValid);
            Assert.Equal("5?", box.Text);

            box.Text = "5";
            box.MinimumValue = 20;
            Assert.Throws<InvalidOperationException>(() => box.IsValid);
        }

        private class StatefulStatusPanel : StatusPanelControl
        {
            public object Save()
            {
                TrackViewState();
                Width = Unit.Pixel(250);
                return SaveViewState();
            }

            public void Load(object state)
            {
                LoadViewState(state);
            }
        }

        private class NamingBox : Control, INamingContainer
        {
        }

        [Fact]
        public void StatusPanelControlRestoresItsSizeAfterPostBack()
        {
            object state = new StatefulStatusPanel().Save();
            StatefulStatusPanel restored = new StatefulStatusPanel();
            restored.Load(state);
            Assert.Equal(Unit.Pixel(250), restored.Width);
        }

        [Fact]
        public void StatusPanelShowsEachMessageOnceAfterTypeIsSet()
        {
            StatusPanel panel = new StatusPanel();
            panel.Messages.Add("Disk full");
            panel.Type = PanelType.Error;
            StringWriter sw = new StringWriter();
            panel.RenderControl(new HtmlTextWriter(sw));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(sw.ToString(), "Disk full"));
        }

        [Fact]
        public void SectionHeadingShowsPostedTextAsText()
        {
            SectionHeadingCtrl heading = new SectionHeadingCtrl { ID = "heading" };
            new Page().Controls.Add(heading);
            NameValueCollection post = new NameValueCollection();
            post["heading_xml"] = "Text=" + Uri.EscapeDataString("<b>x</b>");
            heading.LoadPostData(heading.UniqueID, post);
            StringWriter sw = new StringWriter();
            heading.RenderControl(new HtmlTextWriter(sw));
            Assert.Contains("&lt;b&gt;x&lt;/b&gt;", sw.ToString());
        }

        [Fact]
        public void TabStripInsideNamingContainerSelectsTheClickedTab()
        {
            Page page = new Page();
            NamingBox box = new NamingBox { ID = "box" };
            TabStrip strip = new TabStrip { ID = "tabs" };
            page.Controls.Add(box);
            box.Controls.Add(strip);
            NameValueCollection post = new NameValueCollection();
            post["__EVENTTARGET"] = "box$__TAB__:General";

            Assert.True(strip.LoadPostData(strip.UniqueID, post));
            Assert.Equal("General", strip.SelectedTab);
        }

        [Fact]
        public void TwoModalControlsOnAPageEachUseTheirOwnFields()
        {
            Page page = new Page();
            ClientModalCtrl first = new ClientModalCtrl { ID = "first", ModalUrl = "a.aspx" };
            ClientModalCtrl second = new ClientModalCtrl { ID = "second", ModalUrl = "a.aspx" };
            page.Controls.Add(first);
            page.Controls.Add(second);
            Assert.NotEqual(first.GetOnClickString(), second.GetOnClickString());
        }

        private class RootSerializer : BaseCodeDomSerializer
        {
            public CodeStatementCollection SetRoot(IDesignerSerializationManager mgr, IComponent component, object codeObject)
            {
                return AddSetRootComponentStatements(mgr, component, codeObject);
            }
        }

        [Fact]
        public void SetRootComponentStatementReachesTheCallerOfASingleExpression()
        {
            Container components = new Container();
            StringLocalizationBinder binder = new StringLocalizationBinder(components);
            DesignerSerializationManager mgr = new DesignerSerializationManager();
            using (mgr.CreateSession())
            {
                CodeStatementCollection statements = new RootSerializer().SetRoot(mgr, binder, new CodePrimitiveExpression(1));
                Assert.Equal(2, statements.Count);
                Assert.Equal("SetRootComponent", ((CodeMethodInvokeExpression)((CodeExpressionStatement)statements[1]).Expression).Method.MethodName);
            }
        }
    }
}
