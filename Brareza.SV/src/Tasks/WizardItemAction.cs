/*
 * Decides whether the wizard action may be offered for a set of items. The action applies only
 * when every Guid is a computer in vComputer whose system type is Win32, and the base class also
 * agrees. A single Guid is wrapped in a collection and checked the same way.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.NS.ContextManagement;
using Brareza.SV.Resources;
using Brareza.NS;

namespace Brareza.SV.Tasks
{
	[Serializable, Guid("70B2C782-5C8C-4CDB-9672-1BB468ED459B")]
    public class WizardItemAction : GenericItemAction
    {
        public string SupportedPlatforms
        {
            get
            {
                return "Win32";
            }
        }
		
        public WizardItemAction()
        {
        }

        public override bool DoesItemActionApply(Guid itemGuid)
        {
            Brareza.Common.GuidCollection coll = new Brareza.Common.GuidCollection();
            coll.Add(itemGuid);
            return DoesItemActionApply(coll);
        }

        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            bool ret = true;

            try
            {
                //build up our comma delimited in-clause
                System.Text.StringBuilder bldrGuids = new System.Text.StringBuilder();
                foreach(Guid guid in itemGuids)
                {
                    bldrGuids.AppendFormat("'{0}',", guid.ToString() );
                }
                // Drops the trailing comma after the last quoted Guid, so two Guids give 'a','b'.
                // On an empty collection Length is 0, so Remove throws and the catch returns
                // false.
                bldrGuids.Remove(bldrGuids.Length-1, 1);

                //create our command with the query
                string strSQL =
					@"SELECT COUNT(*) 
						FROM vComputer
						WHERE Guid IN ({0})
						AND LOWER([System Type]) LIKE LOWER('{1}')";
                // There is no wildcard in 'Win32', so the LIKE acts as a case-insensitive exact
                // match on the system type.
                strSQL = string.Format(strSQL, bldrGuids.ToString(), this.SupportedPlatforms);

                using(DatabaseContext dbc = DatabaseContext.GetContext(true))
                {
                    IDbCommand command = dbc.CreateCommand(strSQL);

                    //execute our scalar
                    object obj = command.ExecuteScalar();
                    // Each matching row is counted once. If 3 Guids are passed and only 2 are
                    // Win32 computers, the count is 2, and 2 < 3 refuses the action. A repeated
                    // Guid also makes the count fall short.
                    if( obj != null && (int)obj < itemGuids.Count )
                    {
                        ret = false;
                    }
                    // The query writes nothing, so the context is rolled back rather than
                    // committed.
                    dbc.Rollback();
                }
            }
            catch(Exception ex)
            {
                EventLog.ReportError( string.Format(
                    "Failed in method SVWizardItemAction | DowsItemActionApply. Error: {0}", ex.Message) );
                // Any error, including a failed query, refuses the action rather than allowing it.
                ret = false;
            }
            
            // The base class result is combined here with the query result already
            // stored in ret.
            ret = ret && base.DoesItemActionApply( itemGuids );

            return ret;
        }
    }

}
