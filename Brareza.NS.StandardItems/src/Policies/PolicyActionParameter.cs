using System;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// A %Name% token of a policy action, filled from SourceField of the given kind of source
	/// (a result column, an environment variable, a setting, a registry value, the message xml
	/// or a property of the policy).
	/// </summary>
	[Serializable]
	public class PolicyActionParameter
	{
		private string m_name = string.Empty;
		private string m_sourceField = string.Empty;
		private PolicyActionParameterType m_sourceType = PolicyActionParameterType.DataSet;

		public string Name { get { return m_name; } set { m_name = value; } }
		public string SourceField { get { return m_sourceField; } set { m_sourceField = value; } }
		public PolicyActionParameterType SourceType { get { return m_sourceType; } set { m_sourceType = value; } }
	}
}
