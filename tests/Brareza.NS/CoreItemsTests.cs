using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.NS.Utilities;
using Xunit;

namespace Brareza.Tests
{
    public class CoreItemsTests
    {
        private class CountingItem : Item
        {
            public int Limit;

            protected override void OnToXml(XmlTextWriter writer)
            {
                writer.WriteElementString("limit", Limit.ToString());
            }

            protected override void OnFromXml(XmlNode itemNode)
            {
                Limit = int.Parse(itemNode.SelectSingleNode("limit").InnerText);
            }
        }

        [Fact]
        public void ItemXmlRoundTripKeepsBaseAndDerivedState()
        {
            var item = new CountingItem { Name = "Nightly <cleanup>", Description = "d", Limit = 7 };
            item.Create(Guid.Empty);

            var copy = new CountingItem();
            copy.Import(item.Export());

            Assert.Equal(item.Guid, copy.Guid);
            Assert.Equal("Nightly <cleanup>", copy.Name);
            Assert.Equal(7, copy.Limit);
            Assert.True(copy.IsCreated);
        }

        private class PlainPolicy : LicensingPolicy
        {
            public PlainPolicy(XPathNavigator doc) : base(Guid.NewGuid(), doc) { }
        }

        [Fact]
        public void PolicyRefusesWithNoLicenceInstalled()
        {
            var doc = new XPathDocument(new StringReader("<policy guid='" + Guid.NewGuid() + "' licenseGuid='" + Guid.NewGuid() + "'/>"));
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToFirstChild();
            var policy = new PlainPolicy(nav);

            Assert.Throws<BrireRenException>(() => policy.RequestLicense(Guid.NewGuid()));
        }

        [Fact]
        public void SettingWatcherHearsChangesAndSettingsClampToRange()
        {
            object heard = null;
            Core.Settings.Watcher("TestWatchedSetting").OnChanged += (s, e) => heard = e.Value;
            Core.Settings["TestWatchedSetting"] = 5;
            Assert.Equal(5, heard);
            Core.Settings["TestWatchedSetting"] = "not a number";
            Assert.Equal(3, Core.Settings.GetInt("TestWatchedSetting", 3));
            Assert.Equal(10, Core.Settings.GetInt("TestWatchedSetting", 10, 20, 1));
        }

        [Fact]
        public void SettingWatcherKeepsItsValueWhenAHandlerSubscribes()
        {
            Core.Settings["TestKeptSetting"] = 7;
            ConfigurationSettingWatcher watcher = Core.Settings.Watcher("TestKeptSetting");
            watcher.OnChanged += (s, e) => { };
            Assert.Equal(7, watcher.Value);
        }

        // A tree filter with no item classes filters nothing out.
        [Fact]
        public void ItemClassFilterWithoutClassesFiltersNothingOut()
        {
            var nodes = new Brareza.Common.Collections.Generic.Set<Brareza.NS.Tree.TreeNodeId> { new Brareza.NS.Tree.TreeNodeId(Guid.NewGuid(), Guid.NewGuid()) };
            Assert.Empty(new Brareza.NS.Tree.Filters.ItemClassesTreeFilter().Filter(nodes, new Brareza.NS.Tree.TreeFragment()));
        }

        [Fact]
        public void InfiniteProgressSizeFormatsAsEmptyTextInsteadOfLoopingForever()
        {
            var run = Task.Run(() => Brareza.NS.StatusMessage.OperationProgress.FormatMemorySize(double.PositiveInfinity));
            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("", run.Result);
        }

        [Fact]
        public void EnglishRegionLocalizationChainEndsInTheInvariantCulture()
        {
            Assert.Equal(new[] { "en", "" }, CultureChain.Get("en-US", ECultureChain.Localization));
        }
    }
}
