/*
 * Decides whether a package version change message should be acted on. It passes only a
 * PackageVersionChangedMsg whose package is an item of the software package class and is named by
 * at least one stored item version. The class check runs first, so the XML query is skipped for
 * any other item, and the profiler records both outcomes.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Messaging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.SoftwareManagement.Messaging
{
    [Guid("29BD0910-5205-44F1-9A5E-D8FE7BD5E7A4")]
    public class PackageVersionChangedFilter : NSMessageFilter
    {
        /// <summary>
        /// Counts item versions whose state XML names the package in the PackageGuid attribute of
        /// its first DeliverSoftware element, across every stored version of every item in the
        /// class fixed here.
        /// </summary>
        private static readonly string packageUsageSql = @"
select count(*) from 
(select 
	cast (vd.State as xml).value('(//DeliverSoftware/@PackageGuid)[1]', 'uniqueidentifier') as PackageGuid 
from ItemClass pd 
join ItemVersions iv  on iv.ItemGuid = pd.Guid  and pd.ClassGuid = '762dd891-4b01-4836-a976-ba8bafe66f2d'
join ItemVersionData vd on vd.VersionGuid = iv.VersionGuid ) qdPacks
where PackageGuid = @pkgGuid  ";

        public override bool EvaluateNSMessage(INSMessage message)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("PackageVersionChanged", "EvaluateNSMessage"))
            {
                var pkgMessage = message as PackageVersionChangedMsg;
                if (pkgMessage == null)
                {
                    return false;
                }

                Guid packageId = pkgMessage.PackageGuid;

                ItemClassGuidRow itemClassGuidRow =
                    DataAccessLayer<ItemDataAccessLayer>.Instance.spItemClassGuidGet(packageId);

                if (itemClassGuidRow == null || itemClassGuidRow.ClassGuid != Constants.Guids.SoftwarePackageClassGuid)
                {
                    CodeProfiler.Attach(cp, "nonSMFPackage ", true);
                    return false;
                }

                var result = DatabaseAbilities.ExecuteScalarInt(packageUsageSql, 0, "@pkgGuid", packageId);
                CodeProfiler.Attach(cp, "affectedPdTasks", result > 0);
                return result > 0;
            }
        }
    }
}
