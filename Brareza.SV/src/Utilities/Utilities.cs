/*
 * Counts how many items reference a given program through the program reference hint, by querying
 * ItemReference rows.
 */
using System;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Resources;
using System.Data;

namespace Brareza.SV.Utilities
{
	public class Utilities
	{
		protected static ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(Utilities));

		public Utilities()
		{
		}

		public static int GetTaskCountForProgram(Guid ProgramGuid)
		{
			int intResult = 0;

			try
			{	
				
				// Both values are passed as parameters, and UPPER on both sides makes the hint
				// comparison case-insensitive.
				string strSQL = "SELECT COUNT(*) FROM ItemReference Where ChildItemGuid = @Guid and UPPER(Hint) = UPPER(@Hint)";

				using(Brareza.NS.ContextManagement.DatabaseContext dbc = Brareza.NS.ContextManagement.DatabaseContext.GetContext(false))
				{
					IDbCommand Command = dbc.CreateCommand(strSQL);
					SVDbUtils.AddParameter(Command, "@Guid", System.Data.DbType.Guid, ProgramGuid);
					SVDbUtils.AddParameter(Command, "@Hint", System.Data.DbType.String, AdvertisementItem.ProgramReferenceHint);

					object objResult = Command.ExecuteScalar();
					// A null scalar leaves the count at 0.
					if(objResult != null)
					{
						intResult = (int) objResult;
					}
				}
			}
			catch(Exception e)
			{
				// Errors are passed on to the caller so that they cannot be mistaken for
				// no tasks.
				string strMessage = e.Message;
				throw;
			}

			return intResult;			
		}
	}
}
