using System;
using System.ComponentModel;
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
    }
}
