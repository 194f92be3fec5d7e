using System;
using System.Data;

namespace Brareza.SV.Portal.DataSets
{
	/// <summary>
	/// The programs of a package with their software portal state and the trustees that may install them.
	/// </summary>
	public class SWRProgramList : DataSet
	{
		private readonly SWRProgramsDataTable m_tableSWRPrograms = new SWRProgramsDataTable();

		public SWRProgramList()
		{
			DataSetName = "SWRProgramList";
			Tables.Add(m_tableSWRPrograms);
		}

		public SWRProgramsDataTable SWRPrograms
		{
			get { return m_tableSWRPrograms; }
		}

		public class SWRProgramsDataTable : DataTable
		{
			public SWRProgramsDataTable() : base("SWRPrograms")
			{
				foreach (string column in new string[] { "ProgramGuid", "ProgramName", "SWRState", "InstallSoftware", "InstallOnApproval" })
					Columns.Add(column, typeof(string));
			}

			public SWRProgramsRow NewSWRProgramsRow()
			{
				return (SWRProgramsRow)NewRow();
			}

			public void AddSWRProgramsRow(SWRProgramsRow row)
			{
				Rows.Add(row);
			}

			protected override Type GetRowType()
			{
				return typeof(SWRProgramsRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SWRProgramsRow(builder);
			}
		}

		/// <summary>
		/// Columns are read by position, so they keep working after a page renames them.
		/// </summary>
		public class SWRProgramsRow : DataRow
		{
			internal SWRProgramsRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string ProgramGuid { get { return (string)this[0]; } set { this[0] = value; } }
			public string ProgramName { get { return (string)this[1]; } set { this[1] = value; } }
			public string SWRState { get { return (string)this[2]; } set { this[2] = value; } }
			public string InstallSoftware { get { return (string)this[3]; } set { this[3] = value; } }
			public string InstallOnApproval { get { return (string)this[4]; } set { this[4] = value; } }
		}
	}
}
