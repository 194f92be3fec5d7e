/*
 * Ties license use under one policy to the agent names that resources report. The constructor
 * collects names from the agentNames/name elements of the policy document and throws
 * ArgumentException when the element or every name is missing. Synchronize runs the base
 * synchronization and then, within one admin database context, deposits reclaims for licensed
 * resources that report none of the listed agents. It also deposits requests for local computers
 * that report a listed agent but hold no license under this policy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.XPath;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.Database;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Licensing
{
	public class LicensingPolicyAgentBased : LicensingPolicy
	{
		private readonly List<string> _agentNames = new List<string>();

		public LicensingPolicyAgentBased(Guid productGuid, XPathNavigator document) : base(productGuid, document)
		{
			XPathNavigator node = document.SelectSingleNode("agentNames");

			if (node == null)
			{
				throw new ArgumentException("Document must contain agentNames element");
			}

			XPathNodeIterator i = node.Select("name");

			// At least one name is required, so the IN (...) lists built in Synchronize always
			// contain a value.
			if (i == null || i.Count == 0)
			{
				throw new ArgumentException("At least one agent name must be specified");
			}

			foreach (XPathNavigator n in i)
			{
				_agentNames.Add(n.Value);
			}
		}

		protected List<string> AgentNames => _agentNames;

		public override void Synchronize()
		{
			using (var profiler = CodeProfiler.StartProfiling("LicensingPolicyAgentBased", "Synchronize"))
			{
				if (profiler != null)
				{
					CodeProfiler.AttachFunctionParameter(profiler, "LicensingPolicyGuid", LicensingPolicyGuid);
				}
				using (var context = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					base.Synchronize();

					// Escaped once and spliced into the IN lists of both queries.
					string agentList = Escaping.EscapeListForSql(_agentNames);

					// The left join plus the null test returns each licensed resource that reports
					// only unlisted agents, or no agent at all, as a row to reclaim.
					string sql = @"
						select ResourceGuid
						from LicenseInUse l  
						left join Inv_BrireRen_AC_Client_Agent on _ResourceGuid = ResourceGuid and [Agent Name] in (" + agentList + @")
						where _ResourceGuid is null and LicensingPolicyGuid = @LicensingPolicyGuid
					";

					using (var cmd = context.CreateCommand(sql))
					{
						context.AddParameter(cmd, "LicensingPolicyGuid", DbType.Guid).Value = LicensingPolicyGuid;
						DepositReclaimsFromDatabaseCommand(cmd);
					}

					// When ReclaimUnmanaged is set, only managed computers qualify; when
					// ReclaimAssetStatus is non-empty, assets whose status is in
					// ReclaimAssetStatusGuids are left out.
					sql = @"
						select distinct _ResourceGuid from Inv_BrireRen_AC_Client_Agent ica
						join vComputerResourceEx as cr on cr.Guid = ica._ResourceGuid
						" + (ReclaimUnmanaged ? " and cr.IsManaged=1\r\n" : "") + (ReclaimAssetStatus.Length > 0 ? 
						"join vFixedAssetResourceStatus as s on s.Guid = ica._ResourceGuid and s.StatusGuid not in (" + Escaping.EscapeListForSql(ReclaimAssetStatusGuids) + ")\r\n" : "") + @"
						left join LicenseInUse liu on ica._ResourceGuid = liu.ResourceGuid and liu.LicensingPolicyGuid = @LicensingPolicyGuid 
						where liu.ResourceGuid is null and ica.[Agent Name] in (" + agentList + @")
						and cr.IsLocal = 1";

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
