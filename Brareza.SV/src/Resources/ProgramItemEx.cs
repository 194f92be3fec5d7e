using System;
using System.Data;
using System.Data.OleDb;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Constants;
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
			// Exit code 0 is the default success code for new programs.
			SuccessCodes = "0";
		}

		protected override void OnClone()
		{
			// Captured before the base clone, which gives this item its new Guid.
			Guid guidPrevProgram = Guid;
			base.OnClone();

			// The cloned program inherits both the install and uninstall links to applications
			// that pointed at the original.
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
					// OLE DB binds parameters by position, not name, so they are added in the
					// order the placeholders appear: Guid first in the SQL, but Hint is added
					// first here.
					OleDbParameter hintParameter = new OleDbParameter("paramHint", DbType.String); hintParameter.Value = strHint;
					OleDbParameter programGuidParameter = new OleDbParameter("paramProgramGuid", DbType.Guid); programGuidParameter.Value = guidPrevProgram;
					cmdAppGuids.Parameters.Add(hintParameter);
					cmdAppGuids.Parameters.Add(programGuidParameter);

					// The read is finished and the context closed before any inserts begin, so the
					// inserts run on separate contexts.
					IDataReader reader = cmdAppGuids.ExecuteReader();
					while (reader.Read())
					{
						appGuids.Add(reader.GetGuid(0));
					}
					reader.Close();
				}

				DatabaseContext cntxt;
				IDbCommand cmd;
				OleDbParameter app;
				OleDbParameter programGuid;
				OleDbParameter hint;
				OleDbParameter referenceType;
				OleDbParameter createdDate;
				OleDbParameter modifiedDate;

				foreach (Guid g in appGuids)
				{
					// Positional VALUES insert that relies on ItemReference having exactly these
					// six columns in this order.
					strSQL = @"INSERT INTO ItemReference 
									VALUES (@ParentItemGuid, @ChildItemGuid, @Hint, @ReferenceType, @CreatedDate, @ModifiedDate)";
					// Each application reference is inserted in its own context, disposed after
					// every row, so earlier rows are not rolled back when a later insert fails.
					cntxt = DatabaseContext.GetContext();
					try
					{
						cmd = cntxt.CreateCommand(strSQL);
						app = new OleDbParameter("paramParentItemGuid", DbType.Guid); app.Value = g;
						cmd.Parameters.Add(app);
						programGuid = new OleDbParameter("paramChildItemGuid", DbType.Guid); programGuid.Value = guidNewProgram;
						cmd.Parameters.Add(programGuid);
						hint = new OleDbParameter("paramHint", DbType.String); hint.Value = strHint;
						cmd.Parameters.Add(hint);
						referenceType = new OleDbParameter("paramReferenceType", DbType.Int16); referenceType.Value = 0;
						cmd.Parameters.Add(referenceType);
						createdDate = new OleDbParameter("paramCreatedDate", DbType.DateTime); createdDate.Value = DateTime.Now;
						cmd.Parameters.Add(createdDate);
						modifiedDate = new OleDbParameter("paramModifiedDate", DbType.DateTime); modifiedDate.Value = DateTime.Now;
						cmd.Parameters.Add(modifiedDate);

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
				// Any failure is logged and swallowed, so the clone itself still completes with
				// possibly incomplete references.
				EventLog.ReportError(ex.StackTrace, ex.Message);
			}
		}
	}
}
