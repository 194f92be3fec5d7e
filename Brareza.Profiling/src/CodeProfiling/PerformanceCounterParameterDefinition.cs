using System;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// A filter on one named parameter: only calls whose value matches count.
	/// </summary>
	[Serializable]
	public class PerformanceCounterParameterDefinition
	{
		private string parameterName;
		private string parameterValue;
		private PerformanceCounterParameterDefinitionType type;

		public PerformanceCounterParameterDefinition(string parameterName, string parameterValue, PerformanceCounterParameterDefinitionType type)
		{
			this.parameterName = parameterName;
			this.parameterValue = parameterValue;
			this.type = type;
		}

		public string ParameterName
		{
			get { return parameterName; }
		}

		public string ParameterValue
		{
			get { return parameterValue; }
		}

		public PerformanceCounterParameterDefinitionType Type
		{
			get { return type; }
		}
	}
}
