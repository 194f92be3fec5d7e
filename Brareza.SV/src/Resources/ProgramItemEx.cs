/*
 * Extends the delivery program item so that a cloned program keeps the application links of its
 * source. A new instance starts with "0" as its success codes. On clone, the source Guid is
 * captured, the base clone runs, and then for the install hint and the uninstall hint, the
 * applications that referenced the source are found and linked to the clone with the same hint.
 */
using System;
using System.Data;
using System.Data.OleDb;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Constants;
using Brareza.SV.Utilities;
using Brareza.NS.Logging;
using System.Runtime.InteropServices;

namespace Brareza.SV.Resources
{
	[GuidAttribute("E810E39B-88D7-4E39-8A08-C92E967106E1")]
	[Serializable()]
	public class ProgramItemEx: ProgramItem
	{
		public ProgramItemEx()
		{
			SuccessCodes = "0";
		}

		protected override void OnClone()
		{
			// Read before base.OnClone; after that call Guid is passed as the clone's, so this
			// local is the only copy of the source program's Guid.
			Guid guidPrevProgram = Guid;
			base.OnClone();

			UpdateApplicationReference(guidPrevProgram, Guid, Constants.Constants.hintApplicationInstalledByProgram);
			UpdateApplicationReference(guidPrevProgram, Guid, Constants.Constants.hintApplicationUninstalledByProgram);

		}

		private void UpdateApplicationReference(Guid guidPrevProgram, Guid guidNewProgram, string strHint)
		{
			try
			{
				string strSQL;
				GuidCollection appGuids = new GuidCollection();

				strSQL = @"SELECT SWMApplication.Guid
										FROM SWMApplication 
										INNER JOIN ItemReference ON SWMApplication.Guid = ItemReference.ParentItemGuid 
										WHERE ItemReference.ChildItemGuid = @Guid 
										AND ItemReference.Hint = @Hint";

				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					IDbCommand cmdAppGuids = context.CreateCommand(strSQL);
					SVDbUtils.AddParameter(cmdAppGuids, "@Guid", DbType.Guid, guidPrevProgram);
					SVDbUtils.AddParameter(cmdAppGuids, "@Hint", DbType.String, strHint);

					IDataReader reader = cmdAppGuids.ExecuteReader();
					while (reader.Read())
					{
						appGuids.Add(reader.GetGuid(0));
					}
					reader.Close();
				}

				DatabaseContext cntxt;
				IDbCommand cmd;

				// Each application gets its own context and insert; the lookup context above is
				// disposed before any insert runs.
				foreach (Guid g in appGuids)
				{
					// The INSERT names no columns, so the values must follow ItemReference's
					// column order: parent, child, hint, reference type, created, modified.
					strSQL = @"INSERT INTO ItemReference 
									VALUES (@ParentItemGuid, @ChildItemGuid, @Hint, @ReferenceType, @CreatedDate, @ModifiedDate)";
					cntxt = DatabaseContext.GetContext();
					try
					{
						cmd = cntxt.CreateCommand(strSQL);
						SVDbUtils.AddParameter(cmd, "@ParentItemGuid", DbType.Guid, g);
						SVDbUtils.AddParameter(cmd, "@ChildItemGuid", DbType.Guid, guidNewProgram);
						SVDbUtils.AddParameter(cmd, "@Hint", DbType.String, strHint);
						SVDbUtils.AddParameter(cmd, "@ReferenceType", DbType.Int16, 0);
						SVDbUtils.AddParameter(cmd, "@CreatedDate", DbType.DateTime, DateTime.Now);
						SVDbUtils.AddParameter(cmd, "@ModifiedDate", DbType.DateTime, DateTime.Now);

						cmd.ExecuteNonQuery();
					}
					finally
					{
						if (cntxt != null)
							((IDisposable)cntxt).Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportError(ex.StackTrace, ex.Message);
			}
		}
	}
}
