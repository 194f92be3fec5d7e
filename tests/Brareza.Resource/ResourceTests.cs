using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Xunit;

namespace Brareza.Tests
{
    public class ResourceTests
    {
        private class SubnetTable : ResourceDataTable
        {
            public SubnetTable(Guid resourceGuid) : base(Guid.NewGuid(), "Inv_Subnet", resourceGuid, true)
            {
                Columns.Add("_ResourceGuid", typeof(Guid));
                Columns.Add("Subnet", typeof(string));
                Columns.Add("Subnet Mask", typeof(string));
            }
        }

        [Fact]
        public void SubnetArithmeticMasksAndValidates()
        {
            Assert.Equal(IPAddress.Parse("192.168.32.0"), SubnetResource.ApplyMask(IPAddress.Parse("192.168.37.200"), 20));
            Assert.True(SubnetResource.ValidateSubnetIPAndMask(IPAddress.Parse("10.0.0.0"), 8));
            Assert.False(SubnetResource.ValidateSubnetIPAndMask(IPAddress.Parse("10.1.0.0"), 8));
            Assert.False(SubnetResource.ValidateSubnetIPAndMask(IPAddress.Parse("10.0.0.0"), 33));
            Assert.True(SubnetResource.ValidateMaskInAddressForm(IPAddress.Parse("255.255.240.0")));
            Assert.False(SubnetResource.ValidateMaskInAddressForm(IPAddress.Parse("255.0.255.0")));
            Assert.Equal(20, SubnetResource.CountMaskBits(IPAddress.Parse("255.255.240.0")));
            Assert.Throws<ArgumentException>(() => SubnetResource.CountMaskBits(IPAddress.Parse("255.0.255.0")));
        }

        [Fact]
        public void CreateSubnetRejectsAnUnmaskedAddressBeforeTheDatabase()
        {
            Assert.Throws<ArgumentException>(() => SubnetResource.CreateSubnet(IPAddress.Parse("10.1.2.3"), 16));
            Assert.Throws<ArgumentOutOfRangeException>(() => SubnetResource.CreateSubnet(IPAddress.Parse("10.0.0.0"), 40));
        }

        [Fact]
        public void ResourceDataTableExportImportsBackWithItsColumnNames()
        {
            Guid resource = Guid.NewGuid();
            SubnetTable source = new SubnetTable(resource);
            DataRow row = source.SingletonRow;
            row["Subnet"] = "10.0.0.0";
            row["Subnet Mask"] = "255.0.0.0";
            Assert.Same(row, source.SingletonRow);

            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            source.Export(writer);
            writer.Flush();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());

            SubnetTable target = new SubnetTable(resource);
            target.Import(doc.DocumentElement);
            Assert.Equal(1, target.Rows.Count);
            Assert.Equal("255.0.0.0", target.Rows[0]["Subnet Mask"]);
            Assert.Equal(resource, target.Rows[0]["_ResourceGuid"]);
        }

        [Fact]
        public void AssociationsImportAndSingletonReplacement()
        {
            XmlDocument doc = new XmlDocument();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            doc.LoadXml("<resourceAssociations guid='" + Guid.NewGuid() + "'><resourceAssociation resourceGuid='" + a + "'/><resourceAssociation resourceGuid='" + b + "'/></resourceAssociations>");
            ResourceAssociations associations = new ResourceAssociations();
            associations.Import(doc.DocumentElement);
            Assert.Equal(2, associations.Resources.Count);

            associations.SingletonResource = b;
            Assert.Equal(1, associations.Resources.Count);
            Assert.Equal(b, associations.SingletonResource);
            associations.SingletonResource = Guid.Empty;
            Assert.Equal(0, associations.Resources.Count);
        }

        [Fact]
        public void DataClassPresentationReadsColumnsListsAndWritesThemBack()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<dataClassPresentation><columns><column name='Level' displayList='Ranged' min='1' max='5' step='2'/>"
                + "<column name='Colour' displayName='Colour name' displayList='Enumerated'><item name='Red' value='R'/></column>"
                + "<column name='Tag' dataMask='PC0000' autoGenerate='true'/></columns></dataClassPresentation>");
            DataClassPresentation presentation = new DataClassPresentation();
            presentation.FromXml(doc.DocumentElement);

            Assert.Equal(new[] { "Level", "Colour", "Tag" }, presentation.GetOrderedColumnList().Cast<string>().ToArray());
            Assert.Equal(new[] { "1", "3", "5" }, presentation.GetDataClassColumnPresentation("level").GetDisplayList().AllKeys);
            Assert.Equal("R", presentation.GetDataClassColumnPresentation("Colour").GetDisplayList()["Red"]);
            Assert.Equal("Tag", presentation.GetDataClassColumnPresentation("Tag").LocalisedDisplayName);
            Assert.Null(presentation.GetDataClassColumnPresentation("Other"));

            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            presentation.ToXml(writer);
            writer.Flush();
            doc.LoadXml(text.ToString());
            DataClassPresentation copy = new DataClassPresentation();
            copy.FromXml(doc.DocumentElement);
            Assert.Equal(3, copy.GetDataClassColumnPresentation("Level").GetDisplayList().Count);
            Assert.True(copy.GetDataClassColumnPresentation("Tag").AutoGenerate);
            Assert.Equal(4, ResourceUtility.getLengthFromSqlType("nvarchar(4)"));
            Assert.Equal(-1, ResourceUtility.getLengthFromSqlType("nvarchar(max)"));
        }

        [Fact]
        public void ViewTypeIsReadFromTheArguments()
        {
            Assert.True(ResourceViews.IsViewType_Create(new Hashtable { { ResourceViews.ViewType, "Create" } }));
            Assert.False(ResourceViews.IsViewType_Summary(new Hashtable { { ResourceViews.ViewType, ResourceViews.ViewType_Create } }));
            Assert.False(ResourceViews.IsViewType_Create(null));
        }

        [Fact]
        public void SummaryPageNamesAreCheckedBeforeAnyQuery()
        {
            ResourceManagerSummary summary = new ResourceManagerSummary();
            Assert.Equal("FullPageDisplayName", summary.GetPageDisplayName(" FULL "));
            Assert.Throws<ArgumentException>(() => summary.GetPageDisplayName("other"));
            Assert.Throws<ArgumentNullException>(() => summary.GetPage("", Guid.NewGuid()));
        }

        [Fact]
        public void SiteSubnetCacheInvalidatesOnceAndIgnoresItsOwnGroupEcho()
        {
            int invalidated = 0;
            EventHandler count = (sender, e) => invalidated++;
            SiteSubnetRelationCache.Invalidated += count;
            try
            {
                SiteSubnetRelationCache.Invalidate();
            }
            finally
            {
                SiteSubnetRelationCache.Invalidated -= count;
            }
            Assert.Equal(1, invalidated);
        }

        // Deleting keys, one of them added and not yet saved, marks the saved one for a DELETE
        // and leaves nothing to export.
        [Fact]
        public void ResourceKeysDeleteTakesUnsavedRowsAndExportsNone()
        {
            ResourceKeysTable keys = new ResourceKeysTable();
            typeof(ResourceKeysTable).GetField("m_resourceGuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(keys, Guid.NewGuid());
            keys.Columns.Add("KeyName");
            keys.Columns.Add("KeyValue");
            keys.Rows.Add("mac", "AA");
            keys.AcceptChanges();
            keys.Rows.Add("name", "PC1");
            keys.Delete();
            Assert.Equal(DataRowState.Deleted, keys.GetChanges().Rows[0].RowState);

            StringWriter text = new StringWriter();
            keys.Export(new XmlTextWriter(text));
            Assert.Equal("<resourceKeys />", text.ToString());
        }
    }
}
