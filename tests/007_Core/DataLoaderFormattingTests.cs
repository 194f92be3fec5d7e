using System;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Xunit;

namespace Brareza.Tests
{
	public class DataLoaderFormattingTests
	{
		[Fact]
		public void RowValuesBecomeSafeSqlLiterals()
		{
			var row = new DataClassRow { ResourceGuid = Guid.NewGuid(), RowAction = DataClassRow.Action.Merge };
			row.SetColumn("Name", "O'Brien'); drop table x --");
			row.SetColumn("When", new DateTime(2020, 1, 2, 3, 4, 5, 6));
			row.SetColumn("name", "Later wins");

			// Column names are matched without regard to case.
			Assert.Equal("Later wins", row["NAME"]);
			Assert.Equal("2020-01-02 03:04:05.006", row["When"]);

			Assert.Equal("N'O''Brien''); drop table x --'", DataLoaderFormatter.ToSql(typeof(string), "O'Brien'); drop table x --"));
			Assert.Equal("1.5", DataLoaderFormatter.ToSql(typeof(double), 1.5));
			Assert.Equal("0x0AFF", DataLoaderFormatter.ToSql(typeof(byte[]), new byte[] { 0x0A, 0xFF }));
			Assert.Equal("NULL", DataLoaderFormatter.ToSql(typeof(string), null));
		}
	}
}
