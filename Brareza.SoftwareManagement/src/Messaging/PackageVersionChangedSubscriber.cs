/*
 * Reacts to a package version change by re-saving each task that uses the package. One query finds
 * items of a fixed class whose stored versions name the package, paired with the parent tasks that
 * reference them. Rows whose item now names a different package are skipped. Each remaining
 * parent, or the item itself when it has no parent, is loaded uncached and saved. Per-row failures
 * are logged and skipped, while a failure in the query or the loop is logged and rethrown.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.Diagnostics.Logging;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.Tasks;

namespace Brareza.SoftwareManagement.Messaging
{
    [Guid("23627F89-3144-4904-B8B7-C5764AECAC07")]
    public class PackageVersionChangedSubscriber : NSMessageSubscriber
    {
        /// <summary>
        /// Returns distinct (QD, PD) pairs; the left outer join keeps items that no parent
        /// references, giving them a NULL QD.
        /// </summary>
        private static readonly string packageUsageSql = @"
select QD,PD from 
(
select distinct
	ir.ParentItemGuid as QD,
	pd.Guid  as PD , 
	cast (vd.State as xml).value('(//DeliverSoftware/@PackageGuid)[1]', 'uniqueidentifier') as PackageGuid 
from ItemClass pd 
join ItemVersions iv  on iv.ItemGuid = pd.Guid  and pd.ClassGuid = '762dd891-4b01-4836-a976-ba8bafe66f2d'
join ItemVersionData vd on vd.VersionGuid = iv.VersionGuid 
left outer join ItemReference ir on ir.ChildItemGuid = pd.Guid and ir.Hint = 'task uses deliversoftware task') qdUsage
where qdUsage.PackageGuid =  @pkgGuid";

        public override void OnNSMessage(INSMessage message)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("PackageVersionChanged", "OnNSMessage"))
            {
                var pkgMessage = message as PackageVersionChangedMsg;
                if (pkgMessage == null)
                {
                    return;
                }

                CodeProfiler.Attach(cp, "packageGuid", pkgMessage.PackageGuid);

                try
                {
                    DataTable dt = DatabaseAbilities.ExecuteDataTable(CommandType.Text, packageUsageSql,
                                                                      "@pkgGuid", pkgMessage.PackageGuid);

                    if (dt == null || dt.Rows.Count == 0)
                        return;

                    foreach (DataRow dr in dt.Rows)
                    {
                        object oQD = dr["QD"];
                        var pd = (Guid) dr["PD"];
                        // With no parent reference the item itself is the task to save; for
                        // example QD NULL with PD X gives qd = X.
                        Guid qd = oQD == DBNull.Value ? pd : (Guid) oQD;

                        // if pd is not used by QD - do nothing
                        var task = Item.GetItem(pd) as DeliverSoftware;
                        // The query matches any stored version, so an item whose current package
                        // differs can still appear and is skipped here; an item that is not a
                        // DeliverSoftware (null) is not skipped.
                        if (task != null && task.PackageGuid != pkgMessage.PackageGuid)
                        {
                            CodeProfiler.Attach(cp, "packageNotUsedByTask", qd);
                            continue;
                        }


                        try
                        {
                            // Loaded with NoCache so Save works from the stored state. A failed
                            // cast leaves item null and makes Save throw, which the catch below
                            // logs before moving to the next row.
                            var item = Item.GetItem(qd, ItemLoadFlags.NoCache) as Brareza.TaskManagement.BaseTask;

                            item.Save();

                            EventLog.ReportVerbose("Updated version of task " + item);
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("Failed to update version of task " + qd, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to process package version change event. Package " + pkgMessage.PackageGuid,
                                             ex);
                    throw;
                }
            }
        }
    }
}
