using System;
using System.Data;
using System.Reflection;
using System.Xml;

using Brareza.NS.StandardItems.NSMessaging;
using Microsoft.Win32;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Fills the %Name% tokens of policy action text from the policy's action parameters.
	/// </summary>
	public static class MHSupport
	{
		/// <summary>
		/// Replaces each %Name% of the policy's action parameters in sourceText by the parameter's
		/// value; a value that cannot be found becomes empty text.
		/// </summary>
		public static string ReplaceActionParameters(NotificationPolicy policy, string sourceText, NPMessage message, DataRow row)
		{
			if (string.IsNullOrEmpty(sourceText))
				return sourceText;
			foreach (PolicyActionParameter parameter in policy.PolicyActionParameters)
			{
				string token = "%" + parameter.Name + "%";
				if (sourceText.IndexOf(token, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
				string value = Convert.ToString(GetValue(policy, parameter, message, row)) ?? string.Empty;
				int index;
				while ((index = sourceText.IndexOf(token, StringComparison.OrdinalIgnoreCase)) >= 0)
					sourceText = sourceText.Substring(0, index) + value + sourceText.Substring(index + token.Length);
			}
			return sourceText;
		}

		private static object GetValue(NotificationPolicy policy, PolicyActionParameter parameter, NPMessage message, DataRow row)
		{
			string field = parameter.SourceField;
			switch (parameter.SourceType)
			{
				case PolicyActionParameterType.DataSet:
					return row != null && row.Table.Columns.Contains(field) ? row[field] : null;
				case PolicyActionParameterType.Environment:
					return Environment.GetEnvironmentVariable(field);
				case PolicyActionParameterType.Global:
					return Configuration.Core.Settings[field];
				case PolicyActionParameterType.Registry:
					// "HKEY_LOCAL_MACHINE\Key\Path\ValueName"
					int slash = field.LastIndexOf('\\');
					return slash < 0 ? null : Registry.GetValue(field.Substring(0, slash), field.Substring(slash + 1), null);
				case PolicyActionParameterType.MessageXml:
					if (message == null)
						return null;
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(message.Xml);
					XmlNode node = doc.DocumentElement.SelectSingleNode(field);
					return node == null ? null : node.InnerText;
				case PolicyActionParameterType.ItemProperty:
					PropertyInfo property = policy.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					return property == null ? null : property.GetValue(policy, null);
			}
			return null;
		}
	}
}
