using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Brareza.Database;
using Brareza.DotNetLib.Data;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;

namespace Brareza.TaskManagement.ClientTask.SiteServer.Policies
{
	/// <summary>
	/// The settings of the task servers (site servers running the task service) that the policy targets.
	/// </summary>
	public class TaskServiceConfigurationPolicy : ClientConfigPolicy
	{
		public const string NameOfServiceConfigurationHep = "ServiceConfiguration";

		private const string ConfigElement = "taskServiceConfiguration";

		private TaskServiceConfiguration m_config = new TaskServiceConfiguration();

		[HierarchyEditable(NameOfServiceConfigurationHep)]
		public TaskServiceConfiguration Config
		{
			get { return m_config; }
			set { m_config = value; }
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			m_config.ToXml(xmlBuilder, ConfigElement);
		}

		protected override void OnFromXml(XmlNode itemElem)
		{
			base.OnFromXml(itemElem);
			if (itemElem.SelectSingleNode(ConfigElement) != null)
			{
				m_config = TaskServiceConfiguration.FromXml(itemElem, ConfigElement);
			}
		}

		/// <summary>
		/// The task server web site a policy starts with: this server's web site.
		/// </summary>
		public static string GetDefaultTsWebSite()
		{
			return Core.BrarezaWebSite;
		}

		/// <summary>
		/// True for an absolute http or https URL, or for an empty one when allowEmpty.
		/// </summary>
		public static bool ValidateTsWebSite(string tsWebSite, bool allowEmpty)
		{
			if (string.IsNullOrEmpty(tsWebSite))
			{
				return allowEmpty;
			}
			Uri uri;
			return Uri.TryCreate(tsWebSite, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Gives a policy with no task server web site this server's web site, and saves it.
		/// </summary>
		public static void UpdateTaskServersWebSite(TaskServiceConfigurationPolicy policy)
		{
			if (string.IsNullOrEmpty(policy.Config.TsWebSite))
			{
				policy.Config.TsWebSite = GetDefaultTsWebSite();
				policy.Save();
			}
		}

		public static bool IsPolicyTargetedToTaskServer(TaskServiceConfigurationPolicy policy, Guid taskServerGuid)
		{
			return policy.ResolveResources().ContainsKey(taskServerGuid);
		}

		/// <summary>
		/// All policies of this kind (only the enabled ones when enabledOnly).
		/// </summary>
		public static IList<TaskServiceConfigurationPolicy> GetPolicies(bool enabledOnly)
		{
			List<Guid> guids = new List<Guid>();
			using (DatabaseContext context = DatabaseContext.GetContext())
			using (SqlCommand command = (SqlCommand)context.CreateCommand())
			using (SqlDataReader reader = DbHelper.ExecuteStoredProcReader(command, "tmSelectAllItemsByBaseClassGuid",
				new object[] { "@BaseClassGuid", SqlDbType.UniqueIdentifier, typeof(TaskServiceConfigurationPolicy).GUID }))
			{
				while (reader.Read())
				{
					guids.Add(reader.GetGuid(0));
				}
			}
			return Load(guids, enabledOnly, false);
		}

		/// <summary>
		/// The policy that targets the task server, or null (logged when reportMissing).
		/// </summary>
		public static TaskServiceConfigurationPolicy GetPolicyTargetedToTaskServer(Guid taskServerGuid, bool enabledOnly, bool readOnly, bool reportMissing)
		{
			IList<TaskServiceConfigurationPolicy> policies = Load(GetTargetingPolicyGuids(taskServerGuid), enabledOnly, readOnly);
			if (policies.Count == 0)
			{
				if (reportMissing)
				{
					EventLog.ReportWarning("No task service configuration policy targets the task server " + taskServerGuid);
				}
				return null;
			}
			return policies[0];
		}

		public static IDictionary<Guid, TaskServiceConfigurationPolicy> GetPoliciesTargetedToTaskServers(IEnumerable<Guid> taskServerGuids, bool enabledOnly, bool readOnly, bool reportMissing)
		{
			Dictionary<Guid, TaskServiceConfigurationPolicy> result = new Dictionary<Guid, TaskServiceConfigurationPolicy>();
			foreach (Guid taskServerGuid in taskServerGuids)
			{
				TaskServiceConfigurationPolicy policy = GetPolicyTargetedToTaskServer(taskServerGuid, enabledOnly, readOnly, reportMissing);
				if (policy != null)
				{
					result[taskServerGuid] = policy;
				}
			}
			return result;
		}

		private static List<Guid> GetTargetingPolicyGuids(Guid taskServerGuid)
		{
			List<Guid> guids = new List<Guid>();
			using (DatabaseContext context = DatabaseContext.GetContext())
			using (SqlCommand command = (SqlCommand)context.CreateCommand())
			using (SqlDataReader reader = DbHelper.ExecuteStoredProcReader(command, "tmGetTaskServerConfiguration",
				"@guid", SqlDbType.UniqueIdentifier, taskServerGuid))
			{
				while (reader.Read())
				{
					guids.Add(new Guid(reader.GetValue(0).ToString()));
				}
			}
			return guids;
		}

		private static IList<TaskServiceConfigurationPolicy> Load(IEnumerable<Guid> guids, bool enabledOnly, bool readOnly)
		{
			List<TaskServiceConfigurationPolicy> policies = new List<TaskServiceConfigurationPolicy>();
			foreach (Guid guid in guids)
			{
				TaskServiceConfigurationPolicy policy = readOnly
					? Item.GetItem<TaskServiceConfigurationPolicy>(guid, ItemLoadFlags.Default)
					: Item.GetItem<TaskServiceConfigurationPolicy>(guid);
				if (policy != null && (!enabledOnly || policy.Enabled))
				{
					policies.Add(policy);
				}
			}
			return policies;
		}
	}
}
