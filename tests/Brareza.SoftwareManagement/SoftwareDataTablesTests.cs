using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Brareza.Resource;
using Brareza.SoftwareManagement.DataClasses;
using Xunit;

namespace Brareza.Tests
{
	public class SoftwareDataTablesTests
	{
		private static readonly ResourceDataClass dataClass = new ResourceDataClass { DataTableName = "T" };

		private static DataTable[] Tables()
		{
			return new DataTable[] { new CompanyKnownAsDataTable(dataClass), new ErrorCodeDetailsDataTable(dataClass), new InstalledSoftwareDataTable(dataClass),
				new MSIProductsDataTable(dataClass), new ServicePackDataTable(dataClass), new SoftwareComponentDataTable(dataClass),
				new SoftwareComponentKnownAsDataTable(dataClass), new SuiteDataTable(dataClass), new TargetPlatformDataTable(dataClass),
				new VersionKnownAsDataTable(dataClass), new SoftwareExecutionDataTable(dataClass), new FileDetailsDataTable(dataClass),
				new InstalledFileDetailsDataTable(dataClass), new ProductKnownAsDataTable(dataClass), new SoftwareReleaseDataTable(dataClass),
				new SVSLayerDetailsDataTable(dataClass), new WindowsOperatingSystemDataTable(dataClass) };
		}

		[Fact]
		public void TablesComeBackFromBinarySerialization()
		{
			foreach (DataTable table in Tables())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				MemoryStream stream = new MemoryStream();
				formatter.Serialize(stream, table);
				stream.Position = 0;
				Assert.Equal(table.Columns.Count, ((DataTable)formatter.Deserialize(stream)).Columns.Count);
			}
		}

		[Fact]
		public void LoadedAndImportedRowsKeepTheirResourceGuid()
		{
			Guid owner = Guid.NewGuid();
			foreach (DataTable table in Tables())
			{
				Assert.Equal(Guid.Empty, table.NewRow()["_ResourceGuid"]);
				table.BeginLoadData();
				object[] values = new object[table.Columns.Count];
				values[table.Columns["_ResourceGuid"].Ordinal] = owner;
				DataRow row = table.LoadDataRow(values, true);
				DataTable copy = table.Clone();
				copy.ImportRow(row);
				Assert.Equal(owner, row["_ResourceGuid"]);
				Assert.Equal(owner, copy.Rows[0]["_ResourceGuid"]);
			}
		}

		[Fact]
		public void KnownAsEntriesAddedByNameHaveAnId()
		{
			Assert.Equal(0, new CompanyKnownAsDataTable(dataClass).AddKnownAsEntry("a")._id);
			Assert.Equal(0, new ProductKnownAsDataTable(dataClass).AddKnownAsEntry("a")._id);
			Assert.Equal(0, new SoftwareComponentKnownAsDataTable(dataClass).AddKnownAsEntry("a")._id);
		}
	}
}
