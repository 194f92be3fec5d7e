/*
 * Ties license use under one policy to the rows of a chosen inventory data class. Synchronize runs
 * the base synchronization and resolves the class to its data table. In one admin database context
 * it reclaims licenses from resources missing from that table and requests licenses for unlicensed
 * resources present in it.
 */
using System;
using System.Data;
using System.Xml.XPath;
using Brareza.Common;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Licensing
{
	public class LicensingPolicyInventoryBased : LicensingPolicy
	{
		/// <summary>
		/// Stays Guid.Empty when the policy document has no inventoryClassGuid element.
		/// </summary>
		private readonly Guid _inventoryClassGuid;

		public LicensingPolicyInventoryBased(Guid productGuid, XPathNavigator policyDoc) : base(productGuid, policyDoc)
		{
			// The element is optional, but a present and malformed value makes the Guid
			// constructor throw FormatException.
			if (policyDoc.SelectSingleNode("inventoryClassGuid") != null)
			{
				_inventoryClassGuid = new Guid(policyDoc.SelectSingleNode("inventoryClassGuid").Value);
			}
		}

		public override void Synchronize()
		{
			using (var profiler = CodeProfiler.StartProfiling("LicensingPolicyInventoryBased", "Synchronize"))
			{
				if (profiler != null)
				{
					CodeProfiler.AttachFunctionParameter(profiler, "LicensingPolicyGuid", LicensingPolicyGuid);
				}
				using (var context = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					base.Synchronize();

					// The as cast gives null when the item is not a DataClass; that case is
					// logged, and the method returns after the base synchronization has already
					// run.
					var dataClass = Item.GetItem(_inventoryClassGuid) as DataClass;
					if (dataClass == null)
					{
						EventLog.ReportError("Licensing policy[" + LicensingPolicyGuid + "] with invalid inventory class guid[" + _inventoryClassGuid + "].");
						return;
					}
					
					string table = dataClass.DataTableNameQualifiedEscaped;

					// A licensed resource with no row in the data table of the class yields a row
					// to reclaim.
					string sql = @"
						select ResourceGuid
						from LicenseInUse l  
						left join " + table + @" on _ResourceGuid = ResourceGuid
						where _ResourceGuid is null and LicensingPolicyGuid = @LicensingPolicyGuid
					";

					using (var cmd = context.CreateCommand(sql))
					{
						context.AddParameter(cmd, "LicensingPolicyGuid", DbType.Guid).Value = LicensingPolicyGuid;
						DepositReclaimsFromDatabaseCommand(cmd);
					}

                    // Requests go only to resources in the table that are owned by the server's
                    // OwnerNSGuid setting and unlicensed under this policy. ReclaimUnmanaged
                    // limits them to managed computers, and a non-empty ReclaimAssetStatus drops
                    // assets in the listed statuses.
                    sql = @"
						select distinct _ResourceGuid from " + table + @" inv 
                        JOIN vRM_Resource_Item ri on ri.Guid=inv._ResourceGuid " + (ReclaimUnmanaged ? @"
                        join vComputerResource as cr on cr.Guid = inv._ResourceGuid and cr.IsManaged=1
						" : "") + (ReclaimAssetStatus.Length > 0 ?
						@"join vFixedAssetResourceStatus as s on s.Guid = inv._ResourceGuid and s.StatusGuid not in (" + Escaping.EscapeListForSql(ReclaimAssetStatusGuids) + @")
						" : "") + @"
						left join LicenseInUse liu on inv._ResourceGuid = liu.ResourceGuid and liu.LicensingPolicyGuid = @LicensingPolicyGuid 
						where liu.ResourceGuid is null
                        and ri.[OwnerNSGuid] = (select ssg.Value from ServerSettingGuids ssg where ssg.[Name] = 'OwnerNSGuid')
					";

					using (var cmd = context.CreateCommand(sql))
					{
						context.AddParameter(cmd, "@LicensingPolicyGuid", DbType.Guid).Value = LicensingPolicyGuid;
						DepositRequestsFromDatabaseCommand(cmd);
					}
				}
			}
		}
	}
}
