using System;
using Brareza.NS.ResourceManagement;
using Xunit;

namespace Brareza.Tests
{
    public class ResourceDataClassTests
    {
        [Fact]
        public void DataClassXmlRoundTripKeepsTableAndColumns()
        {
            var dataClass = new DataClass { Name = "Client Task Servers", DataTableName = "Inv_Client_Task_Servers", MultiRow = true, KeepHistory = true, KeepHistoryDays = 30 };
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Server Guid", shortName = "ServerGuid", sqlType = "uniqueidentifier", isKey = true });
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Host Name", shortName = "Host", sqlType = "nvarchar", Length = 255, isNullable = true });
            dataClass.Create(Guid.Empty);

            var copy = new DataClass();
            copy.Import(dataClass.Export());

            Assert.Equal("[dbo].[Inv_Client_Task_Servers]", copy.DataTableNameQualifiedEscaped);
            Assert.True(copy.MultiRow && copy.KeepHistory);
            Assert.Equal(30, copy.KeepHistoryDays);
            Assert.Equal("ServerGuid,Host", copy.Attributes.shortNames);
            DataClassAttribute host = copy.Attributes.GetAttribute("host name");
            Assert.True(host.IsString && host.isNullable && !host.isKey);
            Assert.Equal(255, host.Length);
        }
    }
}
